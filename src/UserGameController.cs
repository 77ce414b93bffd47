/*
 * Runs the local user's side of a match on top of GameController. It finalizes turns automatically
 * when the player has nothing to decide, counts played action cards and shot outcomes, and
 * broadcasts messenger events when the local player plays a card or becomes ready. Against an AI
 * opponent, the first faceoff card round is wrapped in tutorial steps: HandleFaceoffCards shows an
 * instruction, and PlayCard marks the step as seen and holds the finalize until a follow-up
 * message closes. Further coroutines stage the first-game matchup tutorial with dialogs, pointers,
 * highlighted cards and tweens.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using OBDALIA.MELTANIAEngine.Models;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.Utils;
using System;
using OBDALIA.MELTANIAEngine;
using OBDALIA.MELTANIAEngine.Events;
using DG.Tweening;
using OBDALIA.MELTANIAEngine.Runtime;
using OBDALIA.CCGEngine.Runtime;
using OBDALIA.SharedUI;
using ObjectRegistry = OBDALIA.ObjectRegistry;
using TC;

public class UserGameController : GameController<GameProcessor>
{
    public static readonly int MATCHUP_SELECTION_TIME = 30;
    public static readonly int MATCHUP_TIME = 5;

    /// <summary>
    /// Incremented once for each card the local player finalizes, and read back by
    /// GetActionCardCount.
    /// </summary>
    protected int _actionCardCount;

    /// <summary>
    /// Per-outcome counters. An outcome that was never tracked has no key, and the getters report 0
    /// for it.
    /// </summary>
    protected Dictionary<ShotCounterItem.Outcome, int> _offensiveOutcomes = new Dictionary<ShotCounterItem.Outcome, int>();
    protected Dictionary<ShotCounterItem.Outcome, int> _defensiveOutcomes = new Dictionary<ShotCounterItem.Outcome, int>();

    private static UserGameController _local;
    public static UserGameController Local
    {
        get
        {
            if (_local == null)
            {
                // Searches scene objects for the controller whose player id equals the signed-in
                // account. A null result is not cached, so the search repeats on each access until
                // a controller is found.
                _local = FindObjectsOfType<UserGameController>().FirstOrDefault(x => x.Player.PlayerId == Account.Instance.Id);
            }

            return _local;
        }
    }

    public void TrackActionCard()
    {
        _actionCardCount++;
    }

    public int GetActionCardCount()
    {
        return _actionCardCount;
    }

    public void TrackOffensiveOutcome(ShotCounterItem.Outcome outcome)
    {
        if (!_offensiveOutcomes.ContainsKey(outcome))
            _offensiveOutcomes[outcome] = 0;

        _offensiveOutcomes[outcome]++;
    }

    public void TrackDefensiveOutcome(ShotCounterItem.Outcome outcome)
    {
        if (!_defensiveOutcomes.ContainsKey(outcome))
            _defensiveOutcomes[outcome] = 0;

        _defensiveOutcomes[outcome]++;
    }

    public int GetOffensiveOutcomeCount(ShotCounterItem.Outcome outcome)
    {
        return _offensiveOutcomes.ContainsKey(outcome) ? _offensiveOutcomes[outcome] : 0;
    }

    public int GetDefensiveOutcomeCount(ShotCounterItem.Outcome outcome)
    {
        return _defensiveOutcomes.ContainsKey(outcome) ? _defensiveOutcomes[outcome] : 0;
    }

    public override void PlayCard(RActionCardInstance actionCard)
    {
        Messenger.Broadcast<UserGameController>("LocalPlayerPlayCard", this);

        var tracker = ObjectRegistry.Registry.Find<ITutorialTracker>();
        // The tutorial branch runs only when a tracker is registered, the faceoff_cards step is
        // unseen and the opponent is AI. Marking the step as seen here means it happens only once.
        if (tracker != null && !tracker.HasSeenStep("faceoff_cards", true) && StateHandler.Instance.GetRemotePlayer().IsAI)
        {
            tracker.MarkStepAsSeen("faceoff_cards");
            StartCoroutine(OnFTUEPlayedCard(actionCard));
        }
        else
        {
            FinalizePlayCard(actionCard);
        }
    }

    protected IEnumerator OnFTUEPlayedCard(RActionCardInstance actionCard)
    {
        // Waits 1.5 seconds, shows the follow-up tip, and finalizes the card only after the dialog
        // closes, so the turn is held until then.
        yield return new WaitForSeconds(1.5f);

        TutorialViewData tvData = new TutorialViewData();
        tvData.Title = "NICE PLAY!";
        tvData.Message = "Now that you played a card, <color=#FF0000>prepare to shoot</color>...";
        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.YOffset = -1f;
        tvData.ShowCloseButton = true;
        tvData.HideBackground = true;
        tvData.AnnouncerDelay = 0.0f;
        var tracker = TutorialManager.ShowMessage(tvData);

        yield return tracker.DialogCoroutine;

        FinalizePlayCard(actionCard);
    }

    protected void FinalizePlayCard(RActionCardInstance actionCard)
    {
        // base.PlayCard runs for either player, but only the local player's hand is disabled, its
        // turn finalized and its card counted.
        base.PlayCard(actionCard);

        if (StateHandler.Instance.IsPlayerLocal(Player))
        {
            GameUI.Instance.CardHand.SetEnabled(false);
            FinalizeTurn();
            TrackActionCard();
        }
    }

    public override bool FinalizeTurn()
    {
        var result = base.FinalizeTurn();
        // LocalPlayerReady is broadcast only when the base finalize succeeds.
        if (!result)
            return false;

        Messenger.Broadcast<UserGameController>("LocalPlayerReady", this);
        return true;
    }

    protected override void HandleFaceoffOffense()
    {
        // Each side finalizes at once in its own phase: offense here, and defense in
        // HandleFaceoffDefense.
        if (StateHandler.Instance.GetPlayTypeForPlayer(Player) == PlayType.Offense)
            FinalizeTurn();
    }

    protected override void HandleFaceoffDefense()
    {
        if (StateHandler.Instance.GetPlayTypeForPlayer(Player) == PlayType.Defense)
            FinalizeTurn();
    }

    protected override void HandleJumpBall()
    {
    }

    /// <summary>
    /// Offense finalizes at once during matchup prep, leaving the strategy to defense.
    /// </summary>
    protected override void HandlePrepMatchup()
    {
        if (StateHandler.Instance.GetPlayTypeForPlayer(Player) == PlayType.Offense)
            FinalizeTurn();
    }

    protected IEnumerator HandleMatchupFTUEGame1()
    {
        var allPlayers = StateHandler.Instance.AllCourtPlayers().ToList();
        // Court players ignore input while the intro plays. They are re-enabled once the drag
        // instruction is shown.
        foreach (var playerUIController in allPlayers)
        {
            playerUIController.Events.enabled = false;
        }

        yield return new WaitForSeconds(1.5f);

        // Steps through matchup slots 0 to 3 with a half-second pause on each, about 2 seconds in
        // all.
        for (var matchupIndex = 0; matchupIndex < 4; matchupIndex++)
        {
            var playerSlot = StateHandler.Instance.State.Court.GetPlayerAtSlot(StateHandler.Instance.GetLocalPlayer(), matchupIndex);
            var opponentSlot = StateHandler.Instance.State.Court.GetPlayerAtSlot(StateHandler.Instance.GetRemotePlayer(), matchupIndex);

            var playerCardController = StateHandler.Instance.GetPlayerCardInstanceById(playerSlot.Id);
            var opponentCardController = StateHandler.Instance.GetPlayerCardInstanceById(opponentSlot.Id);

            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(1.2f);

        var tvData = new TutorialViewData();
        tvData.Title = "DRAG TO SET UP OFFENSE";
        tvData.Message = "\"Offense is getting into position...\"";
        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.ShowCloseButton = false;
        tvData.AllowClickThroughs = true;
        tvData.YOffset = -360;
        tvData.AnnouncerDelay = 0.0f;
        // A MatchupsComplete event runs TutorialManager.Instance.Clear for this view.
        tvData.EventListenerMap["MatchupsComplete"] = new List<Callback>() { TutorialManager.Instance.Clear };

        var tracker = TutorialManager.ShowMessage(tvData);

        foreach (var playerUIController in allPlayers)
        {
            playerUIController.Events.enabled = true;
        }

        var refs = GameObject.FindObjectOfType<GameTutorialReferences>();
        refs.SetPointerPositionOffset(new Vector3(1.1f, 5.1f, -2f));
        refs.ShowDragPlayerPointer();

        yield return tracker.DialogCoroutine;

        // Moves on to the slot 4 highlight once the drag dialog is done.
        OnMatchupCreatedFTUEGame1();
    }

    protected void OnMatchupCreatedFTUEGame1()
    {
        StartCoroutine(OnMatchupCreatedFTUEGame1Co());
    }

    protected IEnumerator OnMatchupCreatedFTUEGame1Co()
    {
        // Detaches this method from MatchupsCompleted so later broadcasts of that message don't
        // start the sequence again.
        Messenger.RemoveListener("MatchupsCompleted", OnMatchupCreatedFTUEGame1);

        var playerCardInstance = StateHandler.Instance.State.Court.GetPlayerAtSlot(StateHandler.Instance.GetLocalPlayer(), 4);
        var opponentCardInstance = StateHandler.Instance.State.Court.GetPlayerAtSlot(StateHandler.Instance.GetRemotePlayer(), 4);

        var playerCardController = StateHandler.Instance.GetPlayerCardInstanceById(playerCardInstance.Id);
        var opponentCardController = StateHandler.Instance.GetPlayerCardInstanceById(opponentCardInstance.Id);

        var ftueObjects = new List<GameObject>();
        ftueObjects.Add(playerCardController.ViewTransform.gameObject);
        ftueObjects.Add(opponentCardController.ViewTransform.gameObject);

        // Highlights the two slot 4 cards while the dialog explains offense against defense.
        var tracker = TutorialManager.ShowMessage("SCORE BIG POINTS", "\"Remember:\n<color=red><b>OFFENSE</b></color> points\ngo against\n<color=blue><b>DEFENSE</b></color> points.\"", TutorialViewData.TutorialAnchor.BOTTOM, ftueObjects, true, false);

        var opponentCardView = StateHandler.Instance.GetViewForCardInstance(opponentCardInstance.Id) as PlayerCardDiamondView;
        var playerCardView = StateHandler.Instance.GetViewForCardInstance(playerCardInstance.Id) as PlayerCardDiamondView;

        // Grows the opponent view to 1.35 scale over 0.55 seconds. Then it hides the opponent's
        // Offense element and the player's Defense element.
        DOTween.To(() => opponentCardView.gameObject.transform.localScale, x => opponentCardView.gameObject.transform.localScale = x, new Vector3(1.35f, 1.35f, 1.35f), 0.55f).OnComplete(() => {
            opponentCardView.Offense.gameObject.SetActive(false);
            playerCardView.Defense.gameObject.SetActive(false);
            StartCoroutine(RevealPlayerScoreUI(playerCardView));

        });
        yield return tracker.DialogCoroutine;

        // After the dialog, each highlighted object returns to the Interactable layer and to a
        // scale of one.
        foreach (var go in ftueObjects)
        {
            SceneUtils.SetLayerRecursively(go.transform, "Interactable");
            go.transform.localScale = Vector3.one;
        }
    }

    private IEnumerator RevealPlayerScoreUI(PlayerCardDiamondView scoreUI)
    {
        yield return new WaitForSeconds(0.01f);
    }

    protected override void HandleFaceoffCards()
    {
        // With no playable action cards, the turn finalizes at once. Otherwise the player chooses
        // a card, and the first time against an AI the instruction is shown first.
        if (!StateHandler.Instance.GetPlayableActionCards(Player).Any())
        {
            FinalizeTurn();
        }
        else
        {
            var tracker = ObjectRegistry.Registry.Find<ITutorialTracker>();
            if (tracker != null && !tracker.HasSeenStep("faceoff_cards", true) && StateHandler.Instance.GetRemotePlayer().IsAI)
            {
                StartCoroutine(OnFTUEActionCardInstruction());
            }
        }
    }

    protected IEnumerator OnFTUEActionCardInstruction()
    {
        TutorialViewData tvData = new TutorialViewData();
        tvData.Title = "MAKING PLAYS";
        tvData.Message = "Try out a new\n<color=#FF0000>Action card</color>.";
        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.YOffset = 450.0f;
        tvData.BackgroundAlpha = 0;
        tvData.ShowCloseButton = true;
        tvData.PlayWhoosh = false;
        tvData.AnnouncerDelay = 0f;

        var tracker = TutorialManager.ShowMessage(tvData);

        var originalHandScale = GameUI.Instance.CardHand.transform.localScale;

        // Pulses the hand up to 1.05 scale and back every 0.75 seconds without end. The id lets
        // the pulse be killed after the dialog.
        GameUI.Instance.CardHand.transform.DOScale(1.05f, 0.75f).SetLoops(-1, LoopType.Yoyo).SetId("DOTween_Game_Hand_bounce");

        yield return tracker.DialogCoroutine;

        DOTween.Kill("DOTween_Game_Hand_bounce");

        // Also kills tweens that target the hand component, then restores the saved scale so the
        // pulse leaves no lasting size change.
        GameUI.Instance.CardHand.DOKill();
        GameUI.Instance.CardHand.transform.localScale = originalHandScale;

        var refs = GameObject.FindObjectOfType<GameTutorialReferences>();
        refs.SetPointerType(TutorialReferences.Pointer_Type.DRAG);
        refs.ShowFlickActionPointer();
    }
    
    protected override void HandleEndFaceoff()
    {
    }

    protected override void HandlePreFaceoff()
    {
    }

    protected IEnumerator OnMatchupsCompleteFTUEGame1()
    {
        var tracker = TutorialManager.ShowMessage("GOING HEAD-TO-HEAD", "\"Nice match-ups.\nLet's see how good this offense is.\"", false);
        yield return tracker.DialogCoroutine;

        // Only the player choosing matchups stops the shot clock and finalizes after the dialog.
        if (StateHandler.Instance.IsPlayerMatchupSelector(Player))
        {
            GameUI.Instance.ShotClock.StopClock();
            FinalizeTurn();
        }
    }

    protected override bool AutoFinalizeIfNotActionable 
    { 
        get 
        { 
            // True only while the phase is FaceoffCards, and false in every other phase.
            return 
                StateHandler.Instance.State.Phase == GamePhase.FaceoffCards;
        } 
    }
}
