/*
 * Google Play Games implementation of a network provider. Login state, uid, name and picture are
 * read live from the Play Games platform rather than stored. A static cancel flag shared by every
 * PlayLogin stops repeated sign-in prompts after a failed authentication until Forget clears it.
 * Profile data is read from the local user and copied into Friends through the profile callback.
 */
using UnityEngine;
using System;
using GooglePlayGames;
using OBDALIA.Social;
using OBDALIA.Renrevel.Account;

/// <summary>
/// Google Play Provider
/// </summary>
public class PlayProvider : AuthProviderBase
{
    public PlayProvider()
    {
		OBDALIA.Utils.Logger.Log("PlayProvider ctor");
        PlayGamesPlatform.DebugLogEnabled = true;
    }

    public override ProviderCall Initialize()
    {
        OBDALIA.Utils.Logger.Log("PlayProvider.Initialize()");

        return base.Initialize();
    }

    public override ProviderCall Login()
    {
		// Clears the forgotten state so the provider counts as active again before the login
		// attempt starts.
		HasForgotten = false;
        PlayLogin cmd = new PlayLogin(this);
        cmd.Go();
        return cmd;
    }


    public override ProfileCall GetProfile()
    {
        PlayProfileCall cmd = new PlayProfileCall(OnProfileResponse);
        cmd.Go();
        return cmd;
    }

    protected void OnProfileResponse(ProfileResponse response)
    {
        // The profile call's callback; it copies the response's friend list into a new array
        // stored on the provider.
        Friends = response.Friends.ToArray();
    }


    public override ProviderType ProviderType { get { return ProviderType.GOOGLEPLAY; } }

    public override void Forget()
    {
        // Reset before forgetting, so the next Login shows the Play sign-in again even after an
        // earlier failure.
        PlayLogin._hasCanceled = false;
        base.Forget();
    }

    public override string Uid {
        get { return PlayGamesPlatform.Instance.IsAuthenticated() ? PlayGamesPlatform.Instance.GetUserId() : null; }
        // Uid always comes from the platform's sign-in state, so assignment is rejected.
        // SocialNetworkService sets Uid only for RENREVEL providers.
        set { throw new System.NotSupportedException(); }
    }

    public override string Name {
        get { return PlayGamesPlatform.Instance.IsAuthenticated() ? PlayGamesPlatform.Instance.GetUserDisplayName() : null; }
    }

    public override string ImageUrl {
        get {
            return PlayGamesPlatform.Instance.IsAuthenticated() ? PlayGamesPlatform.Instance.GetUserImageUrl() : null;
        }
    }

    public override void ReportProgress(string achId, float progressPct, bool unlocked)
    {
        PlayGamesPlatform.Instance.ReportProgress(achId, progressPct, (bool success) => {
			OBDALIA.Utils.Logger.Log("PlayProvider.ReportProgress '" + achId + "' success: " + success);
        });
    }

    public override void ShowAchievements()
    {
        PlayGamesPlatform.Instance.ShowAchievementsUI();
    }


    //
    // helper classes
    //

    class PlayLogin : ProviderCall
    {
        /// <summary>
        /// Static, so it is shared by every PlayLogin. After one failed authentication, later
        /// logins finish at once without success until a sign-in succeeds or Forget resets it.
        /// </summary>
        internal static bool _hasCanceled = false;

        private PlayProvider _parent;

        public PlayLogin(PlayProvider parent)
        {
            _parent = parent;
        }


        public override void  Go()
        {
			OBDALIA.Utils.Logger.Log("PlayLogin.Go() - hasCanceled? " + _hasCanceled);

            base.Go();

            if(!_hasCanceled)
            {
                if(PlayGamesPlatform.Instance.IsAuthenticated())
                {
					OBDALIA.Utils.Logger.Log("PlayLogin.Go() - already logged in");
					OBDALIA.Utils.Logger.Log(string.Format("name {0} id {1}", _parent.Name, _parent.Uid));

                    Success = true;
                    _isDone = true;
                }
                else
                {
                    // Authentication reports through a callback, so this call may still be pending
                    // when Go returns.
                    PlayGamesPlatform.Instance.Authenticate((bool success) => 
                    {
                        if (success)
                        {
							OBDALIA.Utils.Logger.Log("PlayLogin.Go() auth succeeded");
							OBDALIA.Utils.Logger.Log(string.Format("name {0} id {1}", _parent.Name, _parent.Uid));

                            Success = true;
                            _isDone = true;
                            _hasCanceled = false;
                        }
                        else
                        {
                            OBDALIA.Utils.Logger.LogError("PlayLogin.Go() auth failed");
                            // A failed sign-in ends the call without success and blocks further
                            // attempts through the static flag.
                            _isDone = _hasCanceled = true;
                        }
                    });
                }
            }
            else
            {
                _isDone = true;
            }

			// Logs true while the authentication callback is still pending and false when the call
			// finished within Go.
			OBDALIA.Utils.Logger.Log("PlayProvider.Login() _isAuthing = " + !_isDone);
        }
    }


    class PlayProfileCall : ProfileCall
    {
        public PlayProfileCall(Action<ProfileResponse> callback)
            : base(callback)
        {

        }

        public override void  Go()
        {
            base.Go();

            // Filled in one pass within Go, so the call is already done when GetProfile returns
            // it.
            Response = new ProfileResponse();

			OBDALIA.Utils.Logger.Log("PlayProfileCall.Go()");

            var friends = PlayGamesPlatform.Instance.localUser.friends;

            foreach(var profile in friends)
            {
                Response.Friends.Add(new SocialNetworkFriendProfile(profile.id, profile.userName, profile.image));
            }

            Response.DisplayName = PlayGamesPlatform.Instance.GetUserDisplayName();
            Response.Picture = PlayGamesPlatform.Instance.GetUserImageUrl();
            Success = true;

            _isDone = true;
        }
    }
}
