/*
 * Base for auth providers. Its default calls are already finished when returned, and it builds
 * auth data from the Uid, token and profile fields. Subclasses supply Uid and ProviderType, and
 * both IsConnected and ProviderAuthData depend on Uid being non-empty. Forget clears the
 * authentication flags and the friends list and sets HasForgotten, which subclasses read to hide
 * identity and stop reporting.
 */
using OBDALIA.Renrevel.Account;
using OBDALIA.Utils;

namespace OBDALIA.Social
{
	public abstract class AuthProviderBase:
		ISocialNetworkProfile,
		ISocialNetworkUserProfile,
		INetworkProvider
	{
		#region PROVIDER

		protected class DummyProviderCall : ProfileCall
		{
			public DummyProviderCall()
				: base(null)
			{
				// Finishes the call at once. The ProfileCall setter skips the callback because it
				// is null and Response is unset, and Success stays false.
				_isDone = true;
			}
		}

		public virtual ProviderCall Initialize()
		{
			return new DummyProviderCall();
		}

		public virtual ProviderCall Login()
		{
			return new DummyProviderCall();
		}

		public virtual ProfileCall GetProfile()
		{
			return new DummyProviderCall();
		}

		public ProviderAuthData ProviderAuthData
		{
			get
			{
				// Without a Uid there is no auth data; otherwise a new object is built on each
				// read.
				if(string.IsNullOrEmpty(Uid))
					return null;
				else
					return new ProviderAuthData(ProviderType, Uid, AuthToken, new SocialNetworkUserProfile(InternalUid, Name, Email, ImageUrl));
			}
		}

		protected bool HasForgotten { get; set; }

		public virtual void Forget()
		{
			IsAuthenticating = IsAuthenticated = false;
			HasForgotten = true;

			Friends = null;
		}

		#endregion

		#region ISOCIALNETWORKSTATUS

		public bool IsConnected { get { return !string.IsNullOrEmpty(Uid); } }

		public bool IsAuthenticating { get; protected set; }
		public bool IsAuthenticated { get; set; }

		public ISocialNetworkFriendProfile[] Friends { get; protected set; }

		public virtual string AuthToken { get; protected set; }

		#endregion

		#region ISOCIALNETWORKUSERPROFILE

		public virtual string Name { get; protected set; }

		public virtual string ImageUrl { get; protected set; }
		public virtual string Email { get; protected set; }

		/// <summary>
		/// Defaults to Uid, so a subclass's Uid override also sets the internal id.
		/// </summary>
		public virtual string InternalUid { get { return Uid; } }

		#endregion

		#region ACHIEVEMENTS

		public virtual void ReportProgress(string achId, float progressPct, bool unlocked)
		{

		}

		public virtual void ShowAchievements()
		{
			
		}

		#endregion

		public abstract string Uid { get; set; }
		public abstract ProviderType ProviderType { get; }
	}
}
