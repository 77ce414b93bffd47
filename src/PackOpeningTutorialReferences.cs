/*
 * Shows a pointer that loops from the first pack slot to the pack opening centre, projected
 * through ViewingCamera rather than Camera.main. Starting a pack drag hides the pointer and begins
 * listening for a cancel. A cancel brings the pointer back only while the tutorial tracker reports
 * step "packs1" as unseen. TweenPointer is overridden with a simpler loop that ignores pointer
 * type and FlickText.
 */
using CCGKit;
using DG.Tweening;
using NBAEngine;
using NBAEngine.Models;
using System.Collections;
using System.Collections.Generic;
using TC;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using UnityEngine.UI;
using static ViewDynamics;
using ObjectRegistry = OBDALIA.ObjectRegistry;


public class PackOpeningTutorialReferences : TutorialReferences
{
    /// <summary>
    /// These are Messenger event names, so the broadcasting side must use exactly these strings.
    /// </summary>
    public const string PACK_DRAG_START_EVENT = "PackOpening_OnPackDragStart";
    public const string PACK_DRAG_CANCEL_EVENT = "PackOpening_OnPackDragCancel";
    public const string CARD_TAP_EVENT = "PackOpening_OnCardTapped";

    public GameObject FirstPackSlot;
    public GameObject PackOpeningCenter;
    public Camera ViewingCamera;

    private void Awake()
    {
        Pointer.gameObject.SetActive(false);
    }

    public void ShowPackDragPointer()
    {
        Pointer.gameObject.SetActive(true);

        GameObject dragObject = FirstPackSlot;
        GameObject dragTarget = PackOpeningCenter;

        // Viewport coordinates run from 0 to 1 and are used directly as the pointer's anchor
        // values.
        Vector2 startPoint2D = ViewingCamera.WorldToViewportPoint(dragObject.transform.position);
        Vector2 endPoint2D = ViewingCamera.WorldToViewportPoint(dragTarget.transform.position);

        StartCoroutine(TweenPointer(startPoint2D, endPoint2D));

        Messenger.RemoveListener(PACK_DRAG_START_EVENT, OnPackDragStarts);
        Messenger.AddListener(PACK_DRAG_START_EVENT, OnPackDragStarts);
    }

    private void OnPackDragStarts()
    {
        // Any restart scheduled by name is dropped once the user actually starts dragging.
        CancelInvoke("RestartPointerForPack");

        Messenger.RemoveListener(PACK_DRAG_START_EVENT, OnPackDragStarts);

        Messenger.RemoveListener(PACK_DRAG_CANCEL_EVENT, OnPackDragCancel);
        // The cancel listener is registered only after a drag has started and is removed on the
        // first cancel.
        Messenger.AddListener(PACK_DRAG_CANCEL_EVENT, OnPackDragCancel);

        _tween = false;

        Pointer.gameObject.SetActive(false);
    }

    private void OnPackDragCancel()
    {
        Messenger.RemoveListener(PACK_DRAG_CANCEL_EVENT, OnPackDragCancel);
        // A drop marks packs1 seen; a later drag's cancel then leaves the pointer dismissed.
        if (!ObjectRegistry.Registry.Find<ITutorialTracker>().HasSeenStep("packs1"))
        {
            RestartPointerForPack();
        }
    }

    public void RestartPointerForPack()
    {
        // Skips the restart while a tween loop is still running, so two TweenPointer coroutines
        // never drive the pointer at once.
        if (!_tween)
        {
            ShowPackDragPointer();
        }
    }

    /// <summary>
    /// Each pass has no delay before it and sets no easing, so DOTween's default ease applies. The
    /// pass is a 1.5 s move followed by a 0.5 s pause, giving a 2 s cycle.
    /// </summary>
    public override IEnumerator TweenPointer(Vector2 startPos, Vector2 endPos)
    {
        _tween = true;

        while(_tween)        
        {
            Pointer.rectTransform.anchorMin = startPos;
            Pointer.rectTransform.anchorMax = startPos;

            ObjectRegistry.Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.TUTORIALWHOOSH);

            var tweener = DOTween.To(() => {
                return Pointer.rectTransform.anchorMin;
            }, x => {
                Pointer.rectTransform.anchorMin = x;
                Pointer.rectTransform.anchorMax = x;
            }, endPos, 1.5f);

            // Polls every frame. Once _tween clears, Kill(false) stops the move without snapping
            // to the end position.
            while(tweener.IsActive() && !tweener.IsComplete())
            {
                if(!_tween)
                {
                    tweener.Kill(false);
                    break;
                }

                yield return null;
            }

            // The pause happens only while still tweening, so a stop leaves the outer loop at
            // once.
            if(_tween)
            {
                yield return new WaitForSeconds(.5f);
            }
        }
    }
}
