/*
 * Pairs a profile result with a provider call that invokes its callback once, when the call first
 * becomes done.
 */
using System;
using System.Collections.Generic;

using OBDALIA.Renrevel.Account;

namespace OBDALIA.Social
{
	public class ProfileResponse
	{
		public string		DisplayName;
		public string		Picture;
		public string		Email;

		public List<ISocialNetworkFriendProfile>	Friends;

		public ProfileResponse()
		{
			Friends = new List<ISocialNetworkFriendProfile>();
		}
	}

	public class ProfileCall : ProviderCall
	{
		public ProfileResponse Response { get; protected set; }

		protected Action<ProfileResponse> _callback;

		public ProfileCall(Action<ProfileResponse> callback)
		{
			_callback = callback;
		}

		protected override bool _isDone
		{
			get
			{
				return base._isDone;
			}
			set
			{
				// The callback runs only on the false-to-true change, and only if Success is true
				// and Response is set. Setting done again does nothing more.
				if(!base._isDone && value && this.Success && _callback != null && this.Response != null)
					_callback(this.Response);

				base._isDone = value;
			}
		}
	}
}
