/*
 * Main screen for the active league challenge. Configure injects services, reads the active
 * challenge and hands it to the game info, series and rewards child views. AnimateIn runs their
 * animations in parallel with the controls setup and may show a one-time welcome message. Play
 * picks a 12-card playbook and launches a game, Retire confirms, calls the service and
 * reconfigures the children, and Collect accepts the reward message from the server inbox.
 * _challenge is the state every handler reads and RetireCo replaces.
 */
using TC.CCGEngine.Models;
using OBDALIA.Renrevel.Platform;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using CoreExtensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class LeagueChallengeView : BaseView<LeagueChallengeView.Input, bool>
{
    public CanvasGroup FadeGroup;
    public LCGameInfoView GameInfoView;
    public LCSeriesInfoView SeriesInfoView;
    public LCRewardsView RewardsView;
    public LCWelcomeMessage WelcomeMessage;
    public Button BackButton;
    public Button PlayButton;
    public Button RetireButton;
    public Button CollectRewardButton;

    [ObjectRegistryDependency]
    protected ILeagueChallengeService _leagueChallengeService;

    [ObjectRegistryDependency]
    protected IServerMessageInbox _serverMessageInbox;

    protected LeagueChallenge _challenge;

    public LeagueChallengeView() { }

    #region View Lifecycle

    public override void Configure (LeagueChallengeView.Input data)
    {
        base.Configure(data);
        _clickBlockerAlphaOverride = 0f;
        // Injection must come before the next line, which reads ActiveChallenge from the injected
        // service.
        Registry.InjectDependencies(this);

        _challenge = _leagueChallengeService.ActiveChallenge;
        GameInfoView.Configure(_challenge);
        SeriesInfoView.Configure(_challenge);
        RewardsView.Configure(_challenge);

        // Attach event handlers
        BackButton.onClick.AddListener(OnBack);
        PlayButton.onClick.AddListener(OnPlay);
        RetireButton.onClick.AddListener(OnRetire);

        // Start fully transparent
        FadeGroup.alpha = 0;
    }

    public override IEnumerator AnimateIn ()
    {
        var animationRoutines = new List<IEnumerator>() ;
        animationRoutines.Add(GameInfoView.AnimateIn());
        animationRoutines.Add(SeriesInfoView.AnimateIn());
        animationRoutines.Add(RewardsView.AnimateIn());
        animationRoutines.Add(ControlsAnimateIn());

        CheckForWelcomeMessage();

        // The fade tween is started but not waited on, so it runs alongside the child animations
        // below.
        FadeGroup.DOFade(1, 0.25f).WaitForCompletion();

        yield return this.StartAndWaitForParallelExecution(animationRoutines, 0f, 0f);
    }

    public override IEnumerator AnimateOut ()
    {
        yield return FadeGroup.DOFade(0, 0.25f).WaitForCompletion();
    }

    public override void OnDisplay (bool firstAppearance)
    {	
    }

    public override void WillDestroy()
    {
    }

    #endregion

    protected IEnumerator ControlsAnimateIn ()
    {
        // Play and Retire appear only while the challenge is incomplete; Collect appears whenever
        // the service holds a reward message, whether or not the challenge is complete.
        PlayButton.gameObject.SetActive(!_challenge.IsComplete);
        RetireButton.gameObject.SetActive(!_challenge.IsComplete);
        CollectRewardButton.onClick.AddListener(OnCollectReward);
        CollectRewardButton.gameObject.SetActive(_leagueChallengeService.ActiveChallengeRewardMessage != null);

        yield return null;
    }

    protected void CheckForWelcomeMessage ()
    {
        // PlayerPrefs remembers the last challenge id shown, so the welcome message appears once
        // for each new challenge id, including the first run when no key exists yet.
        var playerPrefsKey = "league_challenge:lastSeenChallengeId";
        var lastChallengeId = PlayerPrefs.HasKey(playerPrefsKey) ? PlayerPrefs.GetString(playerPrefsKey) : string.Empty;

        if (lastChallengeId != _challenge.Id)
        {
            StartCoroutine(WelcomeMessage.Show());
            PlayerPrefs.SetString(playerPrefsKey, _challenge.Id);
        }
    }

    #region IBTN Handling

    protected void OnBack ()
    {
        Close();
    }

    protected void OnPlay ()
    {
        StartCoroutine(PlayCo());
    }

    protected IEnumerator PlayCo ()
    {
        var aDecks = Registry.Find<IDeckService>();
        var actionDecks = aDecks.GetActionCardDecks();
        ActionCardDeck actionDeck = null;

        var decks = new List<ActionCardDeck>();

        // A deck counts as complete only with exactly 12 items.
        foreach (var deck in actionDecks)
        {
            if (deck.Items.Count == 12)
            {
                decks.Add(deck);
            }
        }

        // With at least one complete deck and more than one deck overall, the player chooses from
        // all decks, not only the complete ones. Cancelling sets a false result and leaves the
        // view open. Example: three decks with one complete opens the dialog.
        if (decks.Count > 0 && actionDecks.Length > 1)
        {
            var playbookSelectData = new PlaybookSelectDialogData { ActionCardDecks = actionDecks.ToList() };
            var tracker = PopupManager.Instance.Display<PlaybookSelectDialogData, ActionCardDeck>(PopupManagerViews.PLAYBOOK_SELECT_DIALOG, playbookSelectData);

            yield return tracker.DialogCoroutine;

            if (tracker.DialogOutput != null)
            {
                actionDeck = tracker.DialogOutput;
            }
            else
            {
                _result = false;
                yield break;
            }
        }
        else if (decks.Count == 1)
        {
            actionDeck = decks[0];
        }


        // No deck was chosen, which here means none is complete, so the player is pointed to the
        // playbook builder and the view stays open.
        if (actionDeck == null)
        {
            GenericPopupReferences.ShowIncompletePlaybook();
            yield break;
        }

        // Launch receives the challenge id, the chosen deck id and the next opponent, and the view
        // closes only after launching.
        LeagueChallengeGame.Launch(_challenge.Id, actionDeck.Id, _challenge.NextOpponent);
        Close();
    }

    protected void OnRetire ()
    {
        StartCoroutine(RetireCo());
    }

    protected IEnumerator RetireCo ()
    {
        var popupData = new GenericPopupData();
        popupData.TitleText = "Retire Attempt";
        popupData.MessageText = "Please confirm you want to retire. Retiring will restart your progress for the challenge.";
        popupData.YesNo = true;
        var confirmationTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
        yield return confirmationTracker.DialogCoroutine;

        if (confirmationTracker.DialogOutput)
        {
            var op = _leagueChallengeService.RetireChallenge();

            // A null operation means the retire request did not start; an error popup is shown and
            // the child views are not refreshed.
            if (op == null)
            {
                popupData = new GenericPopupData();
                popupData.TitleText = "Error";
                popupData.MessageText = "An issue occured, please try again later.";
                confirmationTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
                yield break;
            }

            var pleaseWait = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(
                PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "Please Wait", Op = op });

            yield return pleaseWait.DialogCoroutine;
        }

        // Runs after a finished retire and also after the player declined, re-reading the active
        // challenge so the children show the service's current state.
        _challenge = _leagueChallengeService.ActiveChallenge;
        GameInfoView.Configure(_challenge);
        SeriesInfoView.Configure(_challenge);
        RewardsView.Configure(_challenge);
    }

    protected void OnCollectReward ()
    {
        StartCoroutine(CollectRewardCo());
    }

    protected IEnumerator CollectRewardCo ()
    {
        var rewardMessage = _leagueChallengeService.ActiveChallengeRewardMessage;

        if (rewardMessage != null)
        {
            var acceptOp = _serverMessageInbox.AcceptMessage(rewardMessage);

            yield return this.WaitFor(acceptOp);

            // The button hides only when the server accepted the message; otherwise it stays for
            // another try.
            if (acceptOp.Value)
            {
                CollectRewardButton.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    /// <summary>
    /// Empty input type; the view takes its data from the challenge service.
    /// </summary>
    public class Input
    {
        public Input() { }
    }
}
