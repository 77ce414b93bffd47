/*
 * Adapts a FacebookService taken from the object registry. Initialization, login with a fixed
 * permission list and profile fetching are forwarded to the service. The profile callback copies
 * name, picture, email and friends onto the provider. After Forget, Uid reads null and hides the
 * service's user id until Login clears the flag again.
 */
using OBDALIA;
using OBDALIA.Renrevel.Account;

namespace OBDALIA.Social
{
	public class FacebookProvider : AuthProviderBase
	{
		private FacebookService _fbService;

		public FacebookProvider()
		{
			_fbService = ObjectRegistry.Registry.Find<FacebookService>();
		}

		public override ProviderCall Initialize()
		{
			return _fbService.Init();
		}

		public override ProviderCall Login()
		{
			// Clearing the flag first lets Uid expose the service's user id again.
			HasForgotten = false;

			string[] perms = new string[]{"public_profile", "user_friends", "email"};
			return _fbService.Login(perms);
		}

		public override OBDALIA.Social.ProfileCall GetProfile()
		{
			return _fbService.GetProfile(OnProfileResponse);
		}

		protected void OnProfileResponse(ProfileResponse response)
		{
			Name = response.DisplayName;
			ImageUrl = response.Picture;
			Email = response.Email;

			// ToArray copies the list, so later changes to response.Friends do not reach Friends.
			Friends = response.Friends.ToArray();
		}

		// Social network stuff
		#region ISocialNetworkStatus

		public override string Uid 		{ get { return HasForgotten ? null : _fbService.UserId; } set { throw new System.NotSupportedException(); } }

		public override ProviderType ProviderType { get { return ProviderType.FACEBOOK; } }

		/// <summary>
		/// Read straight from the service; unlike Uid, it is not hidden after Forget.
		/// </summary>
		public override string AuthToken
		{ 
			get 
			{
				return _fbService.AccessTokenString;
			}
		}

		#endregion

		#region ISocialProvider

		public override void Forget()
		{
			base.Forget();

			HasForgotten = true;
		}

		#endregion

		#region ISocialAchievementStatus

		public override void ReportProgress(string achId, float progressPct, bool unlocked)
		{
			// Only unlocks are forwarded. Partial progress is dropped, as are reports made after
			// Forget.
			if(unlocked && !HasForgotten)
				_fbService.UnlockAchievement(achId);
		}
		#endregion
	}
}
