/*
 * Runs the in-match tutorial pointer, which loops from the local player's card at court slot 4 to
 * the remote player's card at slot 4 and stops as soon as a drag begins. Starting a drag
 * subscribes to the drop event, and each drop schedules a restart after three seconds. This
 * repeats until the "MatchupsComplete" message sets _matchupsComplete and runs the drop handling
 * once more to unsubscribe and hide the pointer. A separate flick path points from the bottom of
 * the screen upward until the local player plays a card. The looping animation comes from the base
 * TweenPointer and ends when _tween is cleared.
 */
using CCGKit;
using NBAEngine.Events;
using NBAEngine.Runtime;
using TC;
using OBDALIA.NBAEngine.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Handles specific implementation for Game Tutorial
public class GameTutorialReferences : TutorialReferences
{
    public GameObject LocalPlayerCardsOnCourt;

    public GameObject ActionCardHandContainer;

    /// <summary>
    /// Set only by OnMatchupsComplete and never reset here; once true, OnPlayerDragStops takes the
    /// teardown branch instead of scheduling another restart.
    /// </summary>
    private bool _matchupsComplete;

    public void Awake()
    {
        Pointer.gameObject.SetActive(false);
    }

    public override void ShowDragPlayerPointer()
    {
        base.ShowDragPlayerPointer();

        _startingPoint = GetFirstUnusedCardOnPage();

        // Invoke looks up RestartPointerForPlayer by name, so the retry re-enters this method two
        // seconds later.
        if (_startingPoint == null)
        {
            Invoke("RestartPointerForPlayer", 2f);
            return;
        }

        // The target is always the remote player's card at slot 4, and the result is dereferenced
        // without a check, so a card must occupy that slot.
        RPlayerCardInstance target = StateHandler.Instance.State.Court.GetPlayerAtSlot(StateHandler.Instance.GetRemotePlayer(), 4);
        RPlayerCardInstanceUIController targetController = StateHandler.Instance.GetPlayerCardInstanceById(target.Id);
        _endingPoint = targetController.ViewTransform.gameObject;

        // _positionOffset is added in world space before projection; the viewport result is what
        // the tween writes into the pointer's anchors.
        Vector2 startPoint2D = Camera.main.WorldToViewportPoint(_startingPoint.transform.position + _positionOffset);
        Vector2 endPoint2D = Camera.main.WorldToViewportPoint(_endingPoint.transform.position + _positionOffset);

        StartCoroutine(TweenPointer(startPoint2D, endPoint2D));

        // The handler is removed before it is added, so the restarts that loop back here do not
        // register it a second time.
        Messenger.RemoveListener("OnRPlayerCardDrag", OnPlayerDragStarts);
        Messenger.AddListener("OnRPlayerCardDrag", OnPlayerDragStarts);

        Messenger.RemoveListener("MatchupsComplete", OnMatchupsComplete);
        Messenger.AddListener("MatchupsComplete", OnMatchupsComplete);
    }

    // Special condition where the Player has to swipe first to discard the action card that the Wrong Way action triggers.
    // After that, they have the option to flick any action card in their hand.
    public void ShowFlickActionPointer()
    {
        Messenger.RemoveListener<UserGameController>("LocalPlayerPlayCard", OnPlayerPlaysCard);
        Messenger.AddListener<UserGameController>("LocalPlayerPlayCard", OnPlayerPlaysCard);

        Pointer.gameObject.SetActive(true);

        // Only the first card in the hand is used as the start object.
        ActionCardView actionCardView = GameUI.Instance.CardHand.Items[0];
        _startingPoint = actionCardView.gameObject;
        
        if (_startingPoint == null)
        {
            Invoke("RestartPointerForAction", 2f);
            return;
        }

        // The start and end are fixed viewport points, running from 5% to 50% of the height at 52%
        // of the width, so the flick gesture does not follow the card's actual position.
        Vector2 startPoint2D = new Vector2(.52f, .05f);
        Vector2 endPoint2D = new Vector2(.52f, .5f);

        StartCoroutine(TweenPointer(startPoint2D, endPoint2D));
    }

    /// <summary>
    /// This fires on the local player's next card play. Clearing _tween ends the TweenPointer loop
    /// at its next check.
    /// </summary>
    private void OnPlayerPlaysCard(UserGameController user)
    {
        Messenger.RemoveListener<UserGameController>("LocalPlayerPlayCard", OnPlayerPlaysCard);

        _tween = false;

        Pointer.gameObject.SetActive(false);
    }

    public override void OnPlayerDragStarts()
    {
        // The drop listener exists only between a drag start and the matching OnPlayerDragStops.
        Messenger.AddListener("OnRPlayerCardDrop", OnPlayerDragStops);

        base.OnPlayerDragStarts();
    }

    private void OnMatchupsComplete()
    {
        Messenger.RemoveListener("MatchupsComplete", OnMatchupsComplete);
        _matchupsComplete = true;

        // This reuses the drop handling, but _matchupsComplete is now true, so it tears down
        // instead of restarting.
        OnPlayerDragStops();
    }

    public override void OnPlayerDragStops()
    {
        Messenger.RemoveListener("OnRPlayerCardDrop", OnPlayerDragStops);

        // Any pending restart is cancelled first, so a drop and a matchup completion arriving
        // close together leave at most one scheduled restart.
        CancelInvoke("RestartPointerForPlayer");

        if (!_matchupsComplete)
        {
            Invoke("RestartPointerForPlayer", 3f);
        }
        else
        {
            Messenger.RemoveListener("OnRPlayerCardDrag", OnPlayerDragStarts);
            Pointer.gameObject.SetActive(false);
        }
    }

    public override void RestartPointerForAction()
    {
        ShowDragActionPointer();
    }

    /// <summary>
    /// This is reached by name through Invoke and repeats the full setup, including listener
    /// registration.
    /// </summary>
    public override void RestartPointerForPlayer()
    {
        ShowDragPlayerPointer();
    }

    /// <summary>
    /// The drag always starts from the local player's card at slot 4.
    /// </summary>
    private GameObject GetFirstUnusedCardOnPage()
    {
        RPlayerCardInstance target = StateHandler.Instance.State.Court.GetPlayerAtSlot(StateHandler.Instance.GetLocalPlayer(), 4);
        RPlayerCardInstanceUIController targetController = StateHandler.Instance.GetPlayerCardInstanceById(target.Id);

        return targetController.ViewTransform.gameObject;
    }

    private int GetActionCardCountRequirement()
    {
        return 0;
    }
}
