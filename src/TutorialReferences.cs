/*
 * Base for tutorial screens; it holds the pointer image, an optional flick caption, the start and
 * end objects, and _tween, the shared run switch. Subclasses activate the pointer through the Show
 * methods and start TweenPointer. The drag-start handlers cancel any restart scheduled by name,
 * clear _tween and hide the pointer. TweenPointer loops while _tween holds, moving the pointer's
 * anchors through normalised coordinates. The pointer type chooses the duration, easing, tilt and
 * caption.
 */
using CCGKit;
using DG.Tweening;
using NBAEngine;
using NBAEngine.Models;
using System.Collections;
using System.Collections.Generic;
using TC;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ObjectRegistry = OBDALIA.ObjectRegistry;

public abstract class TutorialReferences : MonoBehaviour
{
    public enum Pointer_Type
    {
        DRAG,
        FLICK
    }

    /// <summary>
    /// Subclasses set these; the base never reads them.
    /// </summary>
    protected GameObject _startingPoint;
    protected GameObject _endingPoint;

    public Image Pointer;
    public TextMeshProUGUI FlickText;

    /// <summary>
    /// Set true on entry to TweenPointer and false by the drag handlers. The loop checks it every
    /// frame, and subclasses test it to avoid starting a second loop.
    /// </summary>
    protected bool _tween;

    /// <summary>
    /// Holds the enum's first value, DRAG, until SetPointerType changes it.
    /// </summary>
    private Pointer_Type _pointerType;
    protected Vector3 _positionOffset = new Vector3(0, 0, 0);
    private string _pointerText = string.Empty;

    public void Start()
    {
        // The caption starts hidden and is shown only during flick passes.
        if (FlickText != null)
        {
            FlickText.gameObject.SetActive(false);
        }
    }

    public void SetPointerPositionOffset(Vector3 positionOffset)
    {
        _positionOffset = positionOffset;
    }

    public void SetPointerType(Pointer_Type pointerType)
    {
        _pointerType = pointerType;
    }

    // Show Pointers
    public virtual void ShowDragPlayerPointer()
    {
        Pointer.gameObject.SetActive(true);
    }

    // Triggered first time a card is interacted with. Stops the pointer motion.
    public virtual void OnPlayerDragStarts()
    {
        // CancelInvoke matches by method name, so it cancels whichever subclass override was
        // scheduled through Invoke.
        CancelInvoke("RestartPointerForPlayer");

        _tween = false;
        Pointer.gameObject.SetActive(false);
    }

    // Triggered when player lifts their grip off a card they're interacting with.
    public virtual void OnPlayerDragStops() {}

    // If the player does the wrong thing and needs to be looped back to restart the pointer.
    public virtual void RestartPointerForPlayer() { }

    public virtual IEnumerator TweenPointer(Vector2 startPos, Vector2 endPos)
    {
        _tween = true;
        while (_tween)
        {
            // Setting both anchors to the same point pins the pointer to that fraction of its
            // parent rect, and the tween moves both anchors together.
            Pointer.rectTransform.anchorMin = startPos;
            Pointer.rectTransform.anchorMax = startPos;

            if (FlickText != null)
            {
                FlickText.gameObject.SetActive(false);
            }

            float animationDuration = 0;
            Ease easing = Ease.Linear;
            switch (_pointerType)
            {
                case Pointer_Type.DRAG:
                    // DRAG moves upright for 1.65 s with OutExpo; FLICK takes 0.6 s with
                    // InOutQuart and starts tilted 45°.
                    animationDuration = 1.65f;
                    easing = Ease.OutExpo;
                    Pointer.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    break;
                case Pointer_Type.FLICK:
                    animationDuration = .6f;
                    easing = Ease.InOutQuart;
                    Pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 45));
                    break;
                default:
                    Pointer.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    break;
            }



            // Each pass starts with a 0.2 s hold at the start point.
            yield return new WaitForSeconds(.2f);

            ObjectRegistry.Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.TUTORIALWHOOSH);

            var tweener = DOTween.To(() => {
                return Pointer.rectTransform.anchorMin;
            }, x => {
                Pointer.rectTransform.anchorMin = x;
                Pointer.rectTransform.anchorMax = x;
            }, endPos, animationDuration).SetEase(easing).OnUpdate(() => {
                if(_pointerType == Pointer_Type.FLICK && FlickText != null)
                {
                    if(!FlickText.gameObject.activeSelf)
                    {
                        FlickText.gameObject.SetActive(true);
                    }

                    FlickText.transform.position = Pointer.transform.position + new Vector3(-12f, 20f, 0f);
                }                

            }).OnComplete(() => { });
            if (_pointerType == Pointer_Type.FLICK )
            {
                // Turns the 45° tilt back to upright over the same duration as the move.
                Tweener rotateTweener = Pointer.transform.DORotate(new Vector3(0, 0, 0), animationDuration, RotateMode.FastBeyond360);
            }

            while (tweener.IsActive() && !tweener.IsComplete())
            {
                if (!_tween)
                {
                    // Stops the move in place rather than jumping to the end, and the caption is
                    // hidden.
                    tweener.Kill(false);
                    
                    if (FlickText != null)
                    {
                        FlickText.gameObject.SetActive(false);
                    }
                    break;
                }

                yield return null;
            }

            // A drag cycle lasts 0.2 + 1.65 + 0.75 = 2.6 s. A flick cycle lasts 0.2 + 0.6 + 1.2 +
            // 0.3 = 2.3 s, with the caption visible during the 1.2 s hold.
            if(_tween)
            { 
                if(_pointerType == Pointer_Type.FLICK && FlickText != null)
                {
                    yield return new WaitForSeconds(1.2f);
                    FlickText.gameObject.SetActive(false);
                    yield return new WaitForSeconds(.3f);
                } 
                else
                {
                    yield return new WaitForSeconds(.75f);
                }
            }
        }
    }

    public virtual void ShowDragActionPointer()
    {
        Pointer.gameObject.SetActive(true);
    }

    // player triggered first time an action card is interacted with. Stops the pointer motion.
    public virtual void OnActionDragStarts()
    {
        // Mirrors OnPlayerDragStarts, but cancels RestartPointerForAction instead.
        CancelInvoke("RestartPointerForAction");

        _tween = false;
        Pointer.gameObject.SetActive(false);
    }

    // Triggered when player lifts their grip off a card they're interacting with.
    public virtual void OnActionDragStops() { }

    // If the player does the wrong thing and needs to be looped back to restart the pointer.
    public virtual void RestartPointerForAction() { }
}
