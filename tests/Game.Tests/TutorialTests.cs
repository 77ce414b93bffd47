using System;
using System.Diagnostics;
using System.Linq;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Account;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The tutorial, played by a new guest from the game's start through every step the game chains to the free main menu.</summary>
public class TutorialTests : BackendTest
{
    /// <summary>Whether a press now scores what the drill counts: a block on defense, else the enabled section (on threes the bonus alone).</summary>
    static bool OnTarget(MultiHitMeter m)
    {
        var r = m.Selector.transform.localEulerAngles;
        bool normal = m.NormalSection.IsHit(r, false), bonus = m.BonusSection.IsHit(r, false);
        return m.IsRunning && m.InputEnabled && m.CanHit && (m.PlayType == PlayType.Defense ? !normal && !bonus : m.NormalSection.IsEnabled() ? normal : !normal && bonus);
    }

    /// <summary>
    /// Plays as a player would until done: closes each message, presses the meter on target, tosses the hand's first card
    /// toward the court once in each card phase and picks man-to-man defense.
    /// </summary>
    static void Play(Func<bool> done, float frame)
    {
        string tossed = null;
        for (var clock = Stopwatch.StartNew(); !done(); Engine.Tick(frame), System.Threading.Thread.Sleep(1))
        {
            Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
            if (Engine.Click("CloseButton") || Engine.Click("ManToManButton") && Engine.Click("ReadyButton")) continue;
            var meter = UnityEngine.Object.FindObjectOfType<PracticeManager>()?.Meter ?? GameUI.Instance?.LocalMeter;
            if (meter != null && OnTarget(meter)) Engine.Click(meter.name);
            var hand = GameUI.Instance?.CardHand;
            if (hand != null && hand.IsEnabled && hand.Items.Count > 0 && hand.Items[0].Events.DragEnabled && StateHandler.Instance.CurrentPhaseId != tossed
                && StateHandler.Instance.State.Phase == GamePhase.FaceoffStageCards && Engine.Drag(hand.Items[0].name, "RemoteMeter"))
                tossed = StateHandler.Instance.CurrentPhaseId;
        }
    }

    static bool Loaded(string scene) => SceneManager.GetActiveScene().name == scene && !SceneTransition.InProgress;

    [Fact]
    public void ANewGuestPlaysTheTutorialFromTheWarmUpsToItsFirstPackAndReachesTheFreeMainMenu()
    {
        PickTheFirstStarterTeam();
        Play(() => Loaded("DeckManager"), 1 / 30f);

        Shows("Add the new Player to your Team deck.");
        Drag("PlayerCardCondensedView(Clone)#1", "DeckManagerTraySlot(Clone)#6");
        Shows("ADD ACTIONS TO PLAYBOOK");
        Assert.Contains("C. Osterdrick</b>", Engine.Screen());
        Click("PlaybookBasedButton");
        Shows("DRAG INTO PLAYBOOK");
        for (int i = 0; i < 6; i++) Drag("ActionCardCondensedView(Clone)#1", "DeckManagerTraySlot(Clone)#1");
        Shows("YOUR DECKS ARE COMPLETE");
        Click("CloseButton");

        Play(() => Loaded("Game") && StateHandler.Instance.State.Phase == GamePhase.GameEnd, 0.1f);
        Shows("GREAT SCRIMMAGE");
        Click("CloseButton");
        RunUntil(() => Loaded("PackOpening"));
        Drag("Static Pack(Clone)", "DropZone");
        var cards = UnityEngine.Object.FindObjectOfType<PackContentsAnimator>();
        RunUntil(() => cards.CardGameObjects.Count(c => c.activeInHierarchy) == 5);
        foreach (var card in cards.CardGameObjects) Click(card.name);
        Shows("NICE CARDS!");
        Click("CloseButton");
        RunUntil(() => Loaded("MainMenu"));
        Shows("More Cards, More Strategy");
        Click("CloseButton");

        Shows("VersusButton [button]\nSoloButton [button]\nManageButton [button]\nStoreButton [button]\n");
        Assert.DoesNotContain("ClickBlocker", Engine.Screen());
        var account = Call<AccountResponse<Account>>((ok, fail) => Registry.Find<IAccountClient<Account, Peer>>().GetAccount(ok, fail)).Account;
        Assert.Subset(account.Data.TutorialSteps, new[] { "starter_pack", "practice", "deck1", "deck2", "first_game", "packs1", "packs2", "packs3", "store_reminder" }.ToHashSet());
    }
}
