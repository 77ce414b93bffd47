/*
 * Runs a tutorial scrimmage against a random-deck AI. When its step is first_game, a reward
 * sequence replaces the usual end-of-phase flow. Launch creates the wrapper, initializes it and
 * only then loads the game scene. The step name travels through the static Step field, which
 * OnPhaseEnd reads and clears. The reward sequence buys a starter pack, refreshes the account and
 * packs, marks the step seen, shows reward popups and ends by loading the pack-opening scene.
 */
using System;
using System.Collections;
using TC;
using TC.CoreExtensions;
using TC.CoreExtensions.Unity;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Inventory.Store;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using CoreExtensions;

public class FTUEGame : BaseLocalGame
{
    /// <summary>
    /// Static, so every instance shares it; it holds the current game's step until OnPhaseEnd
    /// clears it.
    /// </summary>
    [NonSerialized]
    public static string Step;

    public static void Launch(string ftueStep, string playbookId, string opposingTeamId, GameEngineDirectives engineDirectives = null)
    {
        FTUEGame game = BaseGameWrapper.InstantiateWrapperObject<FTUEGame>();
        game.Initialize(ftueStep, playbookId, opposingTeamId, engineDirectives);
        BaseGameWrapper.LaunchGameScene();
    }

    protected void Initialize(string ftueStep, string playbookId, string opposingTeamId, GameEngineDirectives engineDirectives)
    {
        Step = ftueStep;

        GamePlayer playerOneGamePlayer = Match.CreateGamePlayer(playbookId);
        // The opponent's difficulty is passed as the literal 1 rather than read from
        // engineDirectives.
        GamePlayer playerTwoGamePlayer = CreateRandomDeckAI(opposingTeamId, 1, name: "AI");

        Initialize(Guid.NewGuid().ToString(), playerOneGamePlayer, playerTwoGamePlayer, engineDirectives);
    }

    protected override IEnumerator OnPhaseEnd()
    {
        // Step is cleared before branching, so a later game sees no step even if this one was
        // first_game.
        string step = Step;
        Step = null;

        if (step == "first_game")
        {
            yield return StartCoroutine(OnEndGameFTUEGame1());
            // For first_game the base end-of-phase flow does not run; the reward sequence takes
            // over and leaves by loading another scene.
            yield break;
        }

        yield return StartCoroutine(base.OnPhaseEnd());
    }

    protected IEnumerator OnEndGameFTUEGame1()
    {
        // Hide the meter to stop it updating UI.
        GameUI.Instance.LocalMeter.Hide(false);

        // Notify user of reward delivery.
        ViewTracker<PleaseWaitView.Input, bool> pleaseWaitTracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input
        {
            Title = "LOADING REWARDS",
            WaitImageType = PleaseWaitView.WaitImageType.DEFAULT,
        });

        // Purchase pack.
        IStoreService storeService = Registry.Find<IStoreService>();
        IAsyncOp<Purchase<CardPack>> purchaseOp = storeService.PurchaseStarterCurrencyPack();
        yield return this.WaitFor(purchaseOp);

        // Refresh account.
        IAccountService accountService = Registry.Find<IAccountService>();
        // The account and pack refreshes are both started before either is waited on, so they run
        // at the same time.
        IAsyncAPICall<AccountResponse<Account>> accountCall = accountService.RefreshAccount();

        // Refresh inventory.
        IInventoryService inventoryService = Registry.Find<IInventoryService>();
        IAsyncOp<bool> inventoryCall = inventoryService.RefreshPacks();

        yield return this.WaitFor(accountCall);
        yield return this.WaitFor(inventoryCall);

        // This runs only after the purchase and both refreshes have finished.
        yield return Registry.Find<ITutorialTracker>().MarkStepAsSeen("first_game");

        pleaseWaitTracker.View.Close();

        // Display reward popup.
        var data = new FTUERewardsData {
            BackgroundAlpha = 0,
            FocusedCardId = string.Empty,
            SecondaryCardIds = new System.Collections.Generic.List<string>(),
            ShowPack = true,
        };

        var rewards = PopupManager.Instance.Display<FTUERewardsData, bool>(PopupManagerViews.FTUE_CARD_REWARDS, data);


        var tvData = new TutorialViewData
        {
            Title = "GREAT SCRIMMAGE",
            Message = "You earned a <color=#FF0000>Pack</color>! Let's go open it.",
            Anchor = TutorialViewData.TutorialAnchor.BOTTOM,
            ShowCloseButton = true,
            AllowClickThroughs = false,
            BackgroundAlpha = 0,
            YOffset = 60
        };

        var tracker = TutorialManager.ShowMessage(tvData);

        //Need a wait or the clickblocker gets disabled after the close so our click no longer works
        PopupManager.Instance.ClickBlocker.gameObject.SetActive(false);
        yield return tracker.DialogCoroutine;


        // The rewards popup stays up behind the tutorial message and is closed only once that
        // message's dialog has finished.
        rewards.View.Close();


        // Transition to pack opening.
        SceneTransition.LoadScene("PackOpening", string.Empty, true, false);
    }

    protected override string GameTypeString
    {
        get { return "tutorial"; }
    }
}
