/*
 * A 3D transition that moves one object from a start marker to a loop marker with a bouncing ease
 * and does nothing during the loop. On exit it moves the object toward an end marker while
 * rotating it to -180 degrees on z.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TransitionAnimation3D : BaseTransitionAnimation
{
    public Transform objectToAnimate;
    public Transform startPosition;
    public Transform loopPosition;
    public Transform endPosition;
    
    public override void Initialize()
    {
        base.Initialize();

        objectToAnimate.position = startPosition.position;
    }

    public override IEnumerator Display(bool active)
    {
        objectToAnimate.gameObject.SetActive(active);

        yield break;
    }

    public override IEnumerator AnimateIn(bool showImmediately = false)
    {
        yield return StartCoroutine(Display(true));

        // AnimateIn returns only after this 1 second move finishes.
        var tweenIn = objectToAnimate.DOLocalMove(loopPosition.position, 1.0f).SetEase(Ease.OutBounce);
        yield return tweenIn.WaitForCompletion();
    }

    public override void AnimateLoop(float progress)
    {
    }

    public override IEnumerator AnimateOut()
    {
        var tweenMove = objectToAnimate.DOLocalMove(endPosition.position, 0.75f).SetEase(Ease.InBack);
        // The rotation is not awaited; it runs alongside the move with the same 0.75 second
        // duration, so both end together.
        objectToAnimate.DOLocalRotate(new Vector3(0, 0, -180), 0.75f).SetEase(Ease.InBack);

        yield return tweenMove.WaitForCompletion();
    }
}
