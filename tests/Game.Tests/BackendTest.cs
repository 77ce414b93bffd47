using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.Renrevel.Goals;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel;
using OBDALIA.Utils;
using Server;
using TC.AppConfig;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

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
        if (GameObject.Find("Initializers") == null)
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

    /// <summary>Quits the game and starts it again on the same data folder: a fresh engine and registry.</summary>
    protected static void Restart()
    {
        var data = Engine.PersistentDataPath;
        Engine.Reset();
        Engine.PersistentDataPath = data;
        Registry.RefreshBindings();
    }

    /// <summary>Runs the player's scenes from Splash until the main menu is up and the scene transition is over.</summary>
    protected static void StartFromSplash()
    {
        Player.FillScenes();
        SceneManager.LoadScene("Splash");
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !SceneTransition.InProgress);
    }

    /// <summary>
    /// A first start makes the guest account and marks its tutorial steps done through the game's account service;
    /// the seeding runs on the server; then the game starts again from Splash to the main menu.
    /// </summary>
    protected void StartPastTheTutorial(Action seed = null)
    {
        LogIn();
        var steps = Registry.Find<IAccountService>().TrackTutorialSteps(new[] { "starter_pack", "practice", "deck1", "deck2", "first_game", "packs1", "packs3", "store_reminder" });
        RunUntil(() => steps.Done);
        seed?.Invoke();
        Restart();
        StartFromSplash();
    }

    protected static void Wait(IAsyncOp op) => RunUntil(() => op.Done);

    /// <summary>The starter playbook and roster, bought and built through the game's store and deck services.</summary>
    protected static void StarterDecks()
    {
        var store = Registry.Find<IStoreService>();
        var decks = Registry.Find<IDeckService>();
        RunUntil(() => store.IsReady && decks.IsReady);
        Wait(store.PurchaseStarterActionPack());
        Wait(store.PurchaseStarterPlayerPack("BOS"));
        Wait(Registry.Find<IInventoryService>().RefreshCollections());
        Wait(decks.CreateActionCardDeck("Playbook 1"));
        var playbook = decks.GetActionCardDecks()[0];
        playbook.Load(decks.GetActionCardInstances().ToList());
        Wait(decks.UpdateActionCardDeck(playbook));
        Wait(decks.CreatePlayerCardDeck("Roster 1", "BOS"));
        var roster = decks.GetPlayerCardDecks()[0];
        roster.Load(decks.GetPlayerCardInstances().ToList());
        Wait(decks.UpdatePlayerCardDeck(roster));
    }

    /// <summary>A new guest starts the game, closes the first tutorial message and picks the first starter team.</summary>
    protected static void PickTheFirstStarterTeam()
    {
        StartFromSplash();
        Shows("It's time for some warm-ups.");
        Click("CloseButton");
        Shows("SELECT STARTER TEAM");
        Click("Button");
        Click("YesButton");
    }

    /// <summary>Waits until the screen shows the text, then lets the views' animations end.</summary>
    protected static void Shows(string text)
    {
        RunUntil(() => Engine.Screen().Contains(text));
        Engine.Run(1);
    }

    protected static void Click(string name) => Assert.True(Engine.Click(name), name);

    /// <summary>Drags as soon as the object takes a drag (the deck manager blocks its pages while it refreshes them), then lets the views settle.</summary>
    protected static void Drag(string from, string to)
    {
        RunUntil(() => Engine.Drag(from, to));
        Engine.Run(1);
    }

    /// <summary>Makes a call through one of the game's REST clients and returns its answer; an error fails the test.</summary>
    protected static T Call<T>(Func<Action<T>, Action<APIError>, IAsyncAPICall<T>> start) where T : class
    {
        T result = null;
        APIError error = null;
        var call = start(r => result = r, e => error = e);
        RunUntil(() => call.Done);
        Assert.Null(error);
        return result;
    }

    /// <summary>Earns coins as ranked wins do: the ranked-match goal awards 50 for each.</summary>
    protected static void EarnRankedWins(int wins)
    {
        for (int i = 0; i < wins; i++)
            Call<GoalResponse>((ok, fail) => Registry.Find<IGoalClient>().UpdateGoalProgress("9299fef4-e739-41cb-b6e5-76b79a1fc3de",
                new Dictionary<string, int> { ["match:ranked:win"] = 1 }, true, false, ok, fail));
    }
}
