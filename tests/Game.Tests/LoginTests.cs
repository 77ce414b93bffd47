/*
 * Drives the game's start from Splash through login to the main menu. The first test checks that
 * the guest account exists on the server with the same id, that the menu shows its coin count, and
 * that every service finishes initializing as READY. The second test shows that a restart logs
 * into the same account. The third points the API at a FakeBackend that answers authenticate with
 * 409, then declines the account-switch popup and expects the login to fail.
 */
using System.Linq;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Account;
using UnityEngine;
using Xunit;

/// <summary>The game's start: Splash, Login with a guest account on the backend's stand-in, the main menu.</summary>
public class LoginTests : BackendTest
{
    [Fact]
    public void FromSplashAGuestAccountIsMadeAndTheMainMenuShowsItsCoins()
    {
        StartFromSplash();

        var account = Registry.Find<IAccountService>().Account;
        var onServer = Call<AccountResponse<Peer>>((ok, fail) => Registry.Find<IAccountClient<Account, Peer>>().GetAccount(account.Id, ok, fail)).Account;
        Assert.Equal(account.Id, onServer.Id);
        Assert.Equal(account.Currencies.Common.ToString(), Object.FindObjectOfType<MainMenu>().CurrencyCount.text);
        var services = Registry.Root.GetComponentsInChildren<MonoBehaviour>().OfType<IService>().ToList();
        // Waits up to 10 real seconds until no service is still INITIALIZING, then lists the type
        // names of any service that is not READY, so a failure shows which one.
        RunUntil(() => services.All(s => s.Status != ServiceStatus.INITIALIZING), 10);
        Assert.Empty(services.Where(s => s.Status != ServiceStatus.READY).Select(s => s.GetType().Name));
    }

    [Fact]
    public void ASecondStartLogsInWithTheStoredToken()
    {
        var first = LogIn();
        Restart();
        var second = LogIn();

        Assert.Equal(AuthenticationStatus.SUCCESS, Registry.Find<IAuthenticationService>().AuthStatus);
        Assert.Equal(first.Id, second.Id);
    }

    [Fact]
    public void AnAuthenticateAnswered409AsksWhetherToSwitchAndDecliningFailsTheLogin()
    {
        using var backend = new FakeBackend(path => path.EndsWith("/authenticate")
            ? (409, FakeBackend.Envelope(@"{""error"":""provider already linked""}", 409))
            : (200, FakeBackend.Envelope("{}")));
        // Set before any frame runs, so the login's authenticate request goes to the fake server.
        // Its other paths answer 200 with an empty payload.
        TC.AppConfig.ScriptableSingleton<TC.AppConfig.AppSettings>.Instance.ActiveBuildConfig.ApiServer = $"http://127.0.0.1:{backend.Port}/";
        var auth = Registry.Find<IAuthenticationService>();

        RunUntil(() => Object.FindObjectOfType<AccountConflictPopup>() != null);
        Assert.Contains("RENREVEL", Object.FindObjectOfType<AccountConflictPopup>().MessageLabel.text);
        Assert.True(Engine.Click("CancelButton"));
        // The status stays NONE while the decline is being handled; only after it changes is the
        // result checked.
        RunUntil(() => auth.AuthStatus != AuthenticationStatus.NONE);
        Assert.Equal(AuthenticationStatus.AUTH_FAIL, auth.AuthStatus);
    }
}
