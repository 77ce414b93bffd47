using System;
using OBDALIA.ObjectRegistry;
using Server;
using TC.AppConfig;

/// <summary>
/// A test against the backend's stand-in, started on a free loopback port; the game's settings point at it and the
/// registry's initializers run again, as a restart of the game does.
/// </summary>
public abstract class BackendTest : EngineTest, IDisposable
{
    protected readonly StubServer Server = StubServer.Start(0, null);

    protected BackendTest()
    {
        var config = ScriptableSingleton<AppSettings>.Instance.ActiveBuildConfig;
        config.ApiServer = $"http://127.0.0.1:{Server.Port}/";
        config.DirectAssetServer = $"http://127.0.0.1:{Server.Port}/assets/";
        config.PubnubOrigin = $"127.0.0.1:{Server.Port}";
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Registry).TypeHandle);
        if (UnityEngine.GameObject.Find("Initializers") == null)
            Registry.RefreshBindings();
    }

    public void Dispose() => Server.Dispose();

    /// <summary>Logs in as the game does at its start: a new guest account on the server.</summary>
    protected Account LogIn()
    {
        var auth = Registry.Find<IAuthenticationService>();
        RunUntil(() => auth.AuthStatus != AuthenticationStatus.NONE);
        return Registry.Find<IAccountService>().Account;
    }
}
