using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using OBDALIA.Social;
using OBDALIA.Data;
using TC.Data;
using OBDALIA.Analytics;
using TC.Analytics;
using CoreExtensions;
using Logger = OBDALIA.Utils.Logger;

using OBDALIA.MELTANIAEngine.Models;
using OBDALIA.NBAEngine.Models;

public class AuthenticationService<TLocalAccount, TRemoteAccount> : MonoBehaviour, IObjectRegistryClient, IAuthenticationService<TLocalAccount>
    where TLocalAccount : BaseLocalAccount
    where TRemoteAccount : BaseRemoteAccount
{
    [ObjectRegistryDependency]
    protected IStaticDataService _staticData;

    [ObjectRegistryDependency]
    protected IAccountService<TLocalAccount, TRemoteAccount> _accountService;

    [ObjectRegistryDependency]
    protected ISocialNetworkService<TLocalAccount> _socialService;

    [ObjectRegistryDependency]
    protected IAccountConflictHandler _conflictHandler;

    [ObjectRegistryDependency]
    protected IAnalyticsService _analyticsService;

    protected bool _isLoggingIn;

    public AuthenticationStatus AuthStatus { get; protected set; }

    public void Awake()
    {
    }

    /// <summary>
    /// Starts the login coroutine.
    /// </summary>
    public void Start()
    {
        StartCoroutine(LoginCoroutine());
    }

    public IAsyncOp<bool> Login()
    {
        return this.AsyncOp<bool>(LoginCoroutine());
    }

    /// <summary>
    /// Login sequence.
    /// </summary>
    /// <returns>The coroutine.</returns>
    protected IEnumerator LoginCoroutine()
    {
        Logger.Log("AuthService Login Started");

        // This flag serialises LoginCoroutine and AuthenticateNewProviderCoroutine. A second
        // caller polls one frame at a time until the first clears it, and every exit path clears
        // it after yielding its result.
        while (_isLoggingIn)
            yield return null;

        _isLoggingIn = true;

        if (AuthStatus == AuthenticationStatus.SUCCESS)
        {
            yield return true;
            _isLoggingIn = false;
            yield break;
        }

        // if account exists already, refresh it
        if (!string.IsNullOrEmpty(_accountService.AuthToken))
        {
            var refreshCall = _accountService.RefreshAccount();
            yield return this.WaitFor(refreshCall);
            if (refreshCall.HasError)
            {
                // A failed refresh ends the login without trying the platform or a guest account.
                AuthStatus = AuthenticationStatus.AUTH_FAIL;
                yield return false;
                _isLoggingIn = false;
                yield break;
            }
            else
            {
                // Make sure our social provider data is up to date
                yield return this.WaitFor(_socialService.RefreshConnections(_accountService.Account.ProviderEntries)); // connects to new providers and forgets ones no longer in the account
            }
        }
        else
        {
            // With no token, any leftover account and provider state is cleared first.
            this.HandleLogout();
        }


        ProviderType defaultPlatformProvider = GetDefaultPlatformProvider();

        // In the shown code the default provider is always GOOGLEPLAY, so this platform sign-in
        // runs only when no account was restored. Any other platform provider would be tried even
        // with an account present.
        if (defaultPlatformProvider != ProviderType.NONE && (defaultPlatformProvider != ProviderType.GOOGLEPLAY || _accountService.Account == null))
        {
            var authStatusAsync = new AsyncRoutine<AuthenticationStatus>(Authenticate(defaultPlatformProvider, upsert: true));
            yield return this.StartAndWaitFor(authStatusAsync);

            // CONFLICT_SWITCH means Authenticate already logged out while keeping this provider.
            // Retrying with upsert false signs into the account that owns it instead of creating
            // one.
            if (authStatusAsync.Value == AuthenticationStatus.CONFLICT_SWITCH)
            {
                authStatusAsync = new AsyncRoutine<AuthenticationStatus>(Authenticate(defaultPlatformProvider, upsert: false));
                yield return this.StartAndWaitFor(authStatusAsync);
            }
        }

        // Forgetting the platform provider keeps its auth data out of the guest sign-in.
        // Authenticate sends the data of every connected provider.
        if (this._accountService.Account == null)
        {
            var platformProv = this._socialService.GetProvider(defaultPlatformProvider);
            if ( platformProv != null )
            {
                platformProv.Forget();
            }

            // Account Creation
            _socialService.AddProvider(ProviderType.RENREVEL, Guid.NewGuid().ToString());
            // A fresh GUID as the RENREVEL id gives every guest a distinct identity, and upsert
            // true lets the server create the account.
            var newAccountStatusAsync = new AsyncRoutine<AuthenticationStatus>(Authenticate(ProviderType.RENREVEL, upsert: true));
            yield return this.StartAndWaitFor(newAccountStatusAsync);
            if (newAccountStatusAsync.Value == AuthenticationStatus.SUCCESS)
            {
                string teamId = null;

                // With no cached teams, teamId stays null. The int Range excludes its maximum, so
                // 30 teams give an index of 0 to 29.
                Team[] teams = DataCache.Find<Team>().ToArray();
                if (teams.Length > 0)
                {
                    Team team = teams[UnityEngine.Random.Range(0, teams.Length)];
                    teamId = team.Abbreviation;
                }

                yield return this.WaitFor(this._accountService.UpdateProfile(new AccountProfile("MELTANIA Fan", null, teamId)));
            }
        }

        if ( this._accountService.Account != null )
        {
            // make sure we've refreshed our social data after the login
            yield return this.WaitFor(_socialService.RefreshConnections(_accountService.Account.ProviderEntries));

            // The status is set before the profile sync starts. The sync is not awaited, so the
            // login result never waits for it.
            AuthStatus = AuthenticationStatus.SUCCESS;
            StartCoroutine(UpdateSocialDataCoroutine());

            // track login event (if applicable)
            _analyticsService.TrackLogin(_accountService.Account.Id);
        }
        else
        {
            AuthStatus = AuthenticationStatus.AUTH_FAIL;
        }

        yield return AuthStatus == AuthenticationStatus.SUCCESS;
        _isLoggingIn = false;
    }

    /// <summary>
    /// A convenience method to populate the newly authenticated user's profile. This method leverages the 
    /// social service to query whichever authenticated provider has been authenticated for the longest
    /// and pull the information from it.
    /// </summary>
    protected IEnumerator UpdateSocialDataCoroutine()
    {
        // fixes up missing profile information for the newly created user (e.g. missing photo)
        yield return this.WaitFor(_socialService.RefreshProfileData());
        _accountService.UpdateFriendProfiles(_socialService.FriendProfiles);

        var providerEntries = new List<ProviderEntry>(_accountService.Account.ProviderEntries);
        // Guest entries carry no profile data, so only social logins can supply a name or picture.
        providerEntries = providerEntries.FindAll(x => x.Provider != ProviderType.RENREVEL);

        if (providerEntries.Count > 0)
        {
            // Sorting ascending, take the oldest provider
            providerEntries.Sort((x, y) => x.CreatedAt.CompareTo(y.CreatedAt));

            ProviderType profileProviderType = providerEntries[0].Provider;

            if (_socialService.IsAuthenticated(profileProviderType))
            {
                var account = _accountService.Account;
                var provider = _socialService.GetProvider(profileProviderType);

                // An empty provider value keeps the current profile value. The update is sent only
                // if name or picture differs, and TeamId is carried over.
                string name = string.IsNullOrEmpty(provider.Name) ? account.Profile.Name : provider.Name;
                string picture = string.IsNullOrEmpty(provider.ImageUrl) ? account.Profile.Picture : provider.ImageUrl;

                if ( name != account.Profile.Name || picture != account.Profile.Picture)
                {
                    yield return this.WaitFor(_accountService.UpdateProfile(new AccountProfile(name, picture, account.Profile.TeamId)));
                }

                // Data is changed in place and then saved as a whole.
                if( !string.IsNullOrEmpty(provider.Email) && provider.Email != account.Data.Email )
                {
                    account.Data.Email = provider.Email;
                    yield return this.WaitFor(_accountService.UpdateData(account.Data));
                }
            }
        }
    }

    /// <summary>
    /// handle the results of a user logging out of their account. (kill our account service's AUTH_TOKEN and handle any providers in the social service)
    /// </summary>
    protected void HandleLogout()
    {
        this.HandleLogout(ProviderType.NONE);
    }

    /// <summary>
    /// Logs out, keeping the given conflicting provider.
    /// </summary>
    /// <param name="conflictProvider"></param>
    protected void HandleLogout(ProviderType conflictProvider)
    {
        // Logout is tracked only when a session was active. Both branches reset the account and
        // providers.
        if (AuthStatus == AuthenticationStatus.SUCCESS)
        {
            AuthStatus = AuthenticationStatus.NONE;
            _accountService.ResetAccount();
            // A plain logout passes NONE. A conflict passes the provider needed for the retry.
            _socialService.ClearProvidersExcept(conflictProvider);
            _analyticsService.TrackLogout();
        }
        else
        {
            // clean up any stale credentials
            _accountService.ResetAccount();
            _socialService.ClearProvidersExcept(conflictProvider);
        }
    }

    /// <summary>
    /// When the app returns from background, refresh the user's account.
    /// </summary>
    /// <param name="isPaused"></param>
    public void OnApplicationPause(bool isPaused)
    {
        if (!isPaused && AuthStatus == AuthenticationStatus.SUCCESS)
        {
            // The refresh on resume is fire-and-forget. Its result is not checked.
            _accountService.RefreshAccount();
        }
    }

    protected ProviderType GetDefaultPlatformProvider()
    {
        ProviderType defaultPlatformType = ProviderType.NONE;
        defaultPlatformType = ProviderType.GOOGLEPLAY;

        return defaultPlatformType;
    }

    /// <summary>
    /// Log the user out of the app
    /// </summary>
    public void Logout()
    {
        HandleLogout();
    }

    public IAsyncOp<AuthenticationStatus> AuthenticateNewProvider(ProviderType providerType)
    {
        return this.AsyncOp<AuthenticationStatus>(AuthenticateNewProviderCoroutine(providerType));
    }

    protected IEnumerator AuthenticateNewProviderCoroutine(ProviderType providerType)
    {
        while (_isLoggingIn)
            yield return null;

        _isLoggingIn = true;

        // Linking an extra login requires a signed-in account.
        if (_accountService.Account == null || AuthStatus != AuthenticationStatus.SUCCESS)
        {
            yield return AuthenticationStatus.AUTH_FAIL;
        }
        else
        {
            if (_socialService.IsAuthenticated(providerType))
            {
                yield return AuthenticationStatus.SUCCESS;
            }
            else
            {
                var authStatusAsync = new AsyncRoutine<AuthenticationStatus>(Authenticate(providerType, false));
                yield return this.StartAndWaitFor(authStatusAsync);

                if ( authStatusAsync.Value == AuthenticationStatus.CONFLICT_SWITCH )
                {
                    // After switching accounts, authenticate the new provider once more.
                    var conflictStatusAsync = new AsyncRoutine<AuthenticationStatus>(Authenticate(providerType, false));
                    yield return this.StartAndWaitFor(conflictStatusAsync);
                    // A successful retry leaves the result as CONFLICT_SWITCH, and only a failed
                    // retry replaces it. The refresh and profile sync below therefore run only
                    // when no switch happened.
                    if (conflictStatusAsync.Value != AuthenticationStatus.SUCCESS)
                        authStatusAsync = conflictStatusAsync;
                }

                if (authStatusAsync.Value == AuthenticationStatus.SUCCESS)
                {
                    yield return this.WaitFor(_socialService.RefreshConnections(_accountService.Account.ProviderEntries)); // connects to new providers and forgets ones no longer in the account
                    StartCoroutine(UpdateSocialDataCoroutine());
                }

                yield return authStatusAsync.Value;
            }
        }

        _isLoggingIn = false;
    }



    protected IEnumerator Authenticate(ProviderType providerType, bool upsert = false)
    {
        Logger.Log(string.Format("AuthenticationService.Authenticate({0}, {1})", providerType, upsert));

        // Passing null as the id still creates a provider entry. The HasProvider check below
        // catches a failure.
        _socialService.AddProvider(providerType, null);

        if (!_socialService.HasProvider(providerType))
        {
            Logger.LogWarning("Failed to create provider for " + providerType);
            yield return AuthenticationStatus.CONNECT_FAIL;
            yield break;
        }

        yield return this.WaitFor(_socialService.ConnectProvider(providerType));
        if (!_socialService.IsConnected(providerType))
        {
            Logger.LogWarning("Failed to connect to " + providerType);
            INetworkProvider prov = _socialService.GetProvider(providerType);
            if (prov != null)
            {
                // A provider that failed to connect is forgotten so the next attempt starts fresh.
                prov.Forget();
            }
            yield return AuthenticationStatus.CONNECT_FAIL;
            yield break;
        }

        var provider = _socialService.GetProvider(providerType);
        if (!provider.IsAuthenticated)
        {
            // If the account already lists this provider, it is only marked authenticated locally,
            // with no server call.
            if (_accountService.Account == null || !_accountService.Account.HasProvider(providerType))
            {
                // The server receives auth data for all connected providers, not only the one
                // being added.
                var providers = new List<INetworkProvider>(_socialService.GetConnectedProviders());
                var providerAuthData = providers.ConvertAll(x => x.ProviderAuthData);

                var authCall = _accountService.Authenticate(providerAuthData.ToArray(), upsert);
                yield return this.WaitFor(authCall);

                if (!authCall.HasError)
                {
                    // The returned account may lack this provider even after a successful call, so
                    // it is linked explicitly.
                    if (!_accountService.Account.HasProvider(providerType))
                    {
                        if (providerType != ProviderType.RENREVEL)
                        {
                            // Grab additional profile info for the new provider
                            yield return this.WaitFor(provider.GetProfile());
                        }

                        var addProviderCall = _accountService.AddProvider(provider.ProviderAuthData);

                        yield return this.WaitFor(addProviderCall);

                        if (addProviderCall.HasError)
                        {
                            // Resetting the flag lets a later attempt retry the link.
                            provider.IsAuthenticated = false;
                            yield return AuthenticationStatus.AUTH_FAIL;
                            yield break;
                        }
                    }
                }
                else
                {
                    Logger.LogError(string.Format("Auth Failure adding {0} provider: {1}", providerType, authCall.Error.Message));

                    provider.IsAuthenticated = false;
                    // A 409 status means the provider already belongs to another account.
                    if ((int)authCall.Error.StatusCode == 409)
                    {
                        // If this provider is already tied to another user, bring up the dialog to allow 
                        // the user to switch accounts if the user prefers that.
                        var doSwitch = _conflictHandler.HandleConflict(provider);
                        yield return StartCoroutine(doSwitch);
                        Logger.Log("Continuing after HandleConflict...");

                        if (doSwitch.Value)
                        {
                            // Only the conflicting provider survives the logout, so the caller's
                            // retry can authenticate with it.
                            HandleLogout(providerType);
                            yield return AuthenticationStatus.CONFLICT_SWITCH;
                            yield break;
                        }
                        else
                        {
                            Logger.Log(string.Format("Provider {0} conflict switch declined", providerType));
                            // Forgetting the provider on a decline leaves the current account
                            // unchanged.
                            provider.Forget();
                            yield return AuthenticationStatus.CONFLICT_DECLINED;
                            yield break;
                        }
                    }
                    else
                    {
                        yield return AuthenticationStatus.AUTH_FAIL;
                        yield break;
                    }
                }
            }
            else
            {
                Logger.Log("Provider has already been authenticated.");
            }

            // This is reached after a fresh link or when the account already held the provider.
            provider.IsAuthenticated = true;
        }

        yield return AuthenticationStatus.SUCCESS;
    }

}
