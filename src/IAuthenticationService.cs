using System;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Utils;

/// <summary>
/// Defines available authentication statuses.
/// </summary>
public enum AuthenticationStatus
{
    /// <summary>
    /// There has been no authentication attempt.
    /// </summary>
    NONE,

    /// <summary>
    /// Client was succesfully authenticated with the server.
    /// </summary>
    SUCCESS,

    /// <summary>
    /// Client did not successfully authenticate with the server.
    /// </summary>
    AUTH_FAIL,

    /// <summary>
    /// There was a connection error trying to contact the server.
    /// </summary>
    CONNECT_FAIL,

    /// <summary>
    /// Neither conflict outcome equals SUCCESS, so a caller that checks only for SUCCESS treats
    /// both as not authenticated.
    /// </summary>
    CONFLICT_SWITCH,

    /// <summary>
    /// This is a separate value from AUTH_FAIL and CONNECT_FAIL, so callers can tell a declined
    /// conflict apart from a failure.
    /// </summary>
    CONFLICT_DECLINED,
    UNAUTH = NONE
}

/// <summary>
/// Interface for handling authentication duties.
/// </summary>
/// <typeparam name="TLocalAccount">The local account.</typeparam>
public interface IAuthenticationService<TLocalAccount> where TLocalAccount : BaseLocalAccount
{
    /// <summary>
    /// The autentication status of the user.
    /// </summary>
    AuthenticationStatus AuthStatus { get; }

    /// <summary>
    /// Performs the Login operation.
    /// </summary>
    /// <returns>True on success.</returns>
    IAsyncOp<bool> Login();

    /// <summary>
    /// Authenticates the specified provider.
    /// </summary>
    /// <param name="providerType">Type of the provider.</param>
    /// <returns>The result of the attempt.</returns>
    IAsyncOp<AuthenticationStatus> AuthenticateNewProvider(ProviderType providerType);

    /// <summary>
    /// Performs the Logout operation.
    /// </summary>
    void Logout();
}
