/*
 * Wraps the Facebook SDK: SDK startup as a service step, login, profile fetch, achievement posting
 * and analytics, with login state read straight from the SDK. Startup status lives in
 * _isFBInitializing, which Initialize sets before FB.Init and OnFacebookInit clears. Init can
 * therefore hand back a call that waits on that same flag instead of starting the SDK again.
 * Login, profile and init requests return call objects that start at once and finish when an SDK
 * callback sets their done and success flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using Facebook;
using Facebook.Unity;
using OBDALIA.Renrevel.Account;
using CoreExtensions;

namespace OBDALIA.Social
{
    public class FacebookService : BaseService
    {
        /// <summary>
        /// True only between FB.Init being requested in Initialize and OnFacebookInit running;
        /// InitMonitorCoroutine polls it.
        /// </summary>
        protected bool _isFBInitializing = false;

        protected override IEnumerator Initialize()
        {
            if (!FB.IsInitialized)
            {
                _isFBInitializing = true; // Flag that we're awaiting FB.Init
                FB.Init(OnFacebookInit);

                // FB.Init reports through a callback, so the service step is held open until
                // OnFacebookInit clears the flag; if the SDK was already initialized the step ends
                // at once.
                yield return this.WaitUntil(() => !_isFBInitializing);
            }

            yield break;
        }

        protected void OnFacebookInit()
        {
            Logger.Log("Facebook Init Complete: IsInitialized = " + FB.IsInitialized);

            if (FB.IsInitialized)
            {
                FB.ActivateApp(); // Logs a "first_open" and an "app_activate" event
            }

            _isFBInitializing = false; // Flag that FB.Init completed.
        }

        ////

        public ProviderCall Init()
        {
            // The call is handed InitMonitor as its monitor, so Go polls the shared initialization
            // flag rather than calling FB.Init a second time.
            FbInitCall call = new FbInitCall(InitMonitor);
            call.Go();
            return call;
        }

        protected void  InitMonitor(Action<bool> callback)
        {
            StartCoroutine(InitMonitorCoroutine(callback));
        }

        /// <summary>
        /// Waits one frame per loop while initialization is pending. If Initialize has not started
        /// yet, the flag is false and the callback fires at once with the current FB.IsInitialized
        /// value, which may be false.
        /// </summary>
        protected IEnumerator InitMonitorCoroutine(Action<bool> callback)
        {
            while (_isFBInitializing)
            {
                yield return null;
            }

            // Success is reported from the SDK state, not from the flag, so a finished but failed
            // FB.Init yields false.
            callback(FB.IsInitialized);
        }


        public ProviderCall Login(params string[] permissions)
        {
            FbLoginCall call = new FbLoginCall(permissions);
            call.Go();
            return call;
        }


        public ProfileCall GetProfile(Action<ProfileResponse> callback)
        {
            ProfileCall call = new FbProfileCall(callback);
            call.Go();
            return call;
        }


        public void UnlockAchievement(string achId)
        {
            if (!FB.IsInitialized)
            {
                Logger.LogError("Facebook is not initialized");
                return;
            }

            if (!FB.IsLoggedIn)
            {
                Logger.LogError("Facebook user is not logged in");
                return;
            }

            if (string.IsNullOrEmpty(achId))
            {
                Logger.LogError("Achievement id is null or empty");
                return;
            }

            // Permissions is non-null here because the logged-in check above passed. If
            // publish_actions is already granted, the post goes out without a second login prompt.
            if (Permissions.Contains("publish_actions"))
            {
                UnlockAchievementCall(achId);
                return;
            }

            string[] reqPermissions = new string[] { "publish_actions"};
            // Asks for publish_actions first; the achievement is posted only in the final branch,
            // after a non-empty raw result. Null, error, cancelled or empty results are just
            // logged and nothing is posted.
            FB.LogInWithPublishPermissions(reqPermissions, (ILoginResult result) => 
            {
                if (result == null)
                {
                    Logger.LogError("FB Publish Login result is null");
                }
                else if (!string.IsNullOrEmpty(result.Error))
                {
                    Logger.LogError("FB Publish Login error: " + result.Error);
                }
                else if (result.Cancelled)
                {
                    Logger.LogWarning("FB Publish Login cancelled by user");
                }
                else if (string.IsNullOrEmpty(result.RawResult))
                {
                    Logger.LogError("FB Publish Login result is empty:");
                }
                else if (!string.IsNullOrEmpty(result.RawResult))
                {
                    Logger.Log("FB Publish Login success");

                    UnlockAchievementCall(achId);
                }
            });
        }

        protected void UnlockAchievementCall(string achId)
        {
            Logger.Log("Updating achievement: " + achId);
            // Posts the achievement id as the "achievement" form field. Every outcome is only
            // logged; callers get no result back.
            FB.API("/me/achievements", HttpMethod.POST, (IGraphResult result) =>
            {
                if (result == null)
                {
                    Logger.LogError("FB Achievement result is null");
                }
                else if (!string.IsNullOrEmpty(result.Error))
                {
                    Logger.LogError("FB Achievement Error: " + result.Error);
                }
                else if (result.Cancelled)
                {
                    Logger.LogWarning("FB Achievement cancelled by user");
                }
                else if (string.IsNullOrEmpty(result.RawResult))
                {
                    Logger.Log("FB UpdateAchievement result is empty");
                }
                else
                {
                    Logger.Log("FB UpdateAchievement success: " + result.RawResult);
                }
            },
            new Dictionary<string, string>() { { "achievement", achId } });
        }

        /// <summary>
        /// A false pauseStatus means the app has returned to the foreground, so the app activation
        /// is logged again, but only once the SDK is initialized.
        /// </summary>
        public void OnApplicationPause(bool pauseStatus)
        {
            // Check the pauseStatus to see if we are in the foreground
            // or background
            if (!pauseStatus)
            {
                //app resume
                if (FB.IsInitialized)
                {
                    FB.ActivateApp();
                }
            }
        }

        //// analytics

        public void TrackEvent(string eventName, Dictionary<string, object> eventParams, float sumValue = 0)
        {
            // sumValue defaults to 0 and is passed to the SDK as the event's value, in place of a
            // count.
            FB.LogAppEvent(eventName, sumValue, eventParams);
        }

        public void TrackPurchase(float amount, string currency, Dictionary<string, object> eventParams)
        {
            FB.LogPurchase(amount, currency, eventParams);
        }

        //// state

        public bool IsFBInitialized
        {
            get { return FB.IsInitialized; }
        }

        public bool IsLoggedIn
        {
            get { return FB.IsLoggedIn; }
        }

        public string AccessTokenString
        {
            // Yields null whenever no user is logged in, so callers must check for null before
            // using the token or user id.
            get { return FB.IsLoggedIn ? AccessToken.CurrentAccessToken.TokenString : null; }
        }

        public string UserId
        {
            get { return FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : null; }
        }

        public HashSet<string> Permissions
        {
            // Builds a new set from the current token on each read, so changes made to the
            // returned set do not reach the token. Returns null when logged out.
            get { return FB.IsLoggedIn ? new HashSet<string>(AccessToken.CurrentAccessToken.Permissions) : null; }
        }

        //// helper classes

        class FbInitCall : ProviderCall
        {
            /// <summary>
            /// Receives InitMonitor; calling it with OnInitComplete starts the wait for the shared
            /// initialization flag.
            /// </summary>
            protected Action<Action<bool>> _monitor;

            public FbInitCall(Action<Action<bool>> monitor)
            {
                _monitor = monitor;
            }

            public override void Go()
            {
                base.Go();

                // The call is done only when the monitor invokes OnInitComplete, which may happen
                // in this same frame if initialization is not pending.
                _monitor(OnInitComplete);
            }

            protected void OnInitComplete(bool isInitialized)
            {
                this.Success = isInitialized;
                _isDone = true;
            }
        }

        class FbLoginCall : ProviderCall
        {
            protected string[] _permissions;

            public FbLoginCall(string[] permissions)
            {
                _permissions = permissions;
            }

            public override void Go()
            {
                base.Go();

                // If the SDK is not initialized the call ends at once with Success left false. An
                // existing session counts as success without prompting the user.
                if(FB.IsInitialized)
                {
                    if(!FB.IsLoggedIn)
                    {
                        FB.LogInWithReadPermissions(_permissions, OnAuthorization);
                    }
                    else
                    {
                        Success = true;
                        _isDone = true;
                    }
                }
                else
                {
                    // Done without success, so callers can tell "not initialized" from a completed
                    // login only through Success.
                    _isDone = true;
                }
            }

            private void OnAuthorization(ILoginResult result)
            {
                if (result == null)
                {
                    Logger.LogError("FB LoginResult is null");
                }
                else if (!string.IsNullOrEmpty(result.Error))
                {
                    Logger.LogError("FB Login Error: " + result.Error);
                }
                else if (result.Cancelled)
                {
                    Logger.LogWarning("FB Login cancelled by user");
                }
                else if (string.IsNullOrEmpty(result.RawResult))
                {
                    Logger.Log("FB Login result is empty");
                }
                else
                {
                    Logger.Log("FB Login success");
                }

                // Success depends on the SDK's logged-in state after the callback, not on which
                // result branch above ran. An error that still leaves a session counts as success.
                if (FB.IsLoggedIn)
                {
                    var token = AccessToken.CurrentAccessToken;

                    Logger.Log(string.Format("Login: user '{0}'", token.UserId));

                    // set success
                    this.Success = true;
                }

                _isDone = true;
            }
        }

        class FbProfileCall : ProfileCall
        {
            public FbProfileCall(Action<ProfileResponse> callback)
                : base(callback)
            {

            }

            public override void Go()
            {
                // Both guard failures mark the call done with no Response and Success left false.
                if (!FB.IsInitialized)
                {
                    Logger.LogError("Facebook is not initialized");
                    _isDone = true;
                    return;
                }

                if (!FB.IsLoggedIn)
                {
                    Logger.LogError("Facebook user is not logged in");
                    _isDone = true;
                    return;
                }

                // Base fields always requested: id, first name and a 200 by 200 picture.
                string locationFields = "id,first_name,picture.height(200).width(200)";

                AccessToken token = AccessToken.CurrentAccessToken;

                HashSet<string> permissions = new HashSet<string>(token.Permissions);

                // Email and friends are added only when the current token holds the matching
                // permission. For example, a token with only email yields
                // "id,first_name,picture.height(200).width(200),email".
                if (permissions.Contains("email"))
                {
                    locationFields += ",email";
                }

                if (permissions.Contains("user_friends"))
                {
                    locationFields += ",friends.fields(name,picture.height(200).width(200))";
                }

                // The callback may run in a later frame; _isDone is set after every outcome, but
                // Response and Success are set only in the final branch.
                FB.API("/me?fields=" + locationFields, HttpMethod.GET, (IGraphResult result) =>
                {
                    if (result == null)
                    {
                        Logger.LogError("FB GraphResult is null");
                    }
                    else if (!string.IsNullOrEmpty(result.Error))
                    {
                        Logger.LogError("FB API Error: " + result.Error);
                    }
                    else if (result.Cancelled)
                    {
                        Logger.LogWarning("FB API cancelled by user");
                    }
                    else if (string.IsNullOrEmpty(result.RawResult))
                    {
                        Logger.Log("FB API result is empty");
                    }
                    else if (result.ResultDictionary == null)
                    {
                        Logger.Log("FB API result dictionary is null");
                    }
                    else
                    {
                        Logger.Log("FB API success: " + result.RawResult);

                        Response = new ProfileResponse();

                        var dict = result.ResultDictionary;

                        if (dict.ContainsKey("first_name"))
                        {
                            Response.DisplayName = (string)dict["first_name"];
                        }

                        if (dict.ContainsKey("picture"))
                        {
                            // Reads the nested picture.data.url path of the Graph response; a
                            // missing inner key or a value of another type would make this chain
                            // fail.
                            Response.Picture = (((dict["picture"] as IDictionary)["data"] as IDictionary)["url"] as string);
                        }

                        if (dict.ContainsKey("email"))
                        {
                            Response.Email = (string)dict["email"];
                        }

                        if (dict.ContainsKey("friends"))
                        {
                            IList friends = (dict["friends"] as IDictionary)["data"] as IList;

                            // Each friend entry is an IDictionary with id and name. Its picture
                            // url is null-checked at every level, so a friend without a picture is
                            // still added with a null url.
                            foreach (IDictionary x in friends)
                            {
                                string url = null;

                                if (x.Contains("picture"))
                                {
                                    var img = x["picture"] as IDictionary;

                                    if (img != null)
                                    {
                                        if (img.Contains("data"))
                                        {
                                            var data = img["data"] as IDictionary;

                                            if (data != null)
                                            {
                                                url = data["url"] as string;
                                            }
                                        }
                                    }
                                }

                                Response.Friends.Add(new SocialNetworkFriendProfile(x["id"] as string, x["name"] as string, url));
                            }
                        }

                        // Success is set only after all fields have been copied into Response.
                        Success = true;
                    }

                    _isDone = true;
                });
            }
        }
    }
}
