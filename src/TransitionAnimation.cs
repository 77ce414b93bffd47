/*
 * A UI transition that slides a panel in from the left and slides it out to the right. While
 * loading, it fills a progress bar and spins a spinner. Display turns the whole canvas on or off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TransitionAnimation : BaseTransitionAnimation
{
    public Canvas Canvas;
    public RectTransform MainPanel;
    public Image ProgressBar;
    public Image Spinner;
    
	public override void Initialize()
    {
        base.Initialize();

        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        
        // Places the panel one full width left of zero; with a width of 800 it starts at x = -800,
        // so AnimateIn moves it 800 units to x = 0.
        MainPanel.localPosition = new Vector3(-MainPanel.rect.width, MainPanel.localPosition.y, MainPanel.localPosition.z);
    }

    public override IEnumerator Display(bool active)
    {
        Canvas.gameObject.SetActive(active);

        yield break;
    }
    
    public override IEnumerator AnimateIn(bool showImmediately = false)
    {
        yield return StartCoroutine(Display(true));

        var tweenIn = MainPanel.DOLocalMoveX(0, 1.0f).SetEase(Ease.OutExpo);
        yield return tweenIn.WaitForCompletion();
        
        Spinner.gameObject.SetActive(true);
    }

    public override void AnimateLoop(float progress)
    {
        ProgressBar.fillAmount = progress;
        // Turns the spinner by -300 degrees per second about its z axis, scaled by frame time.
        Spinner.transform.Rotate(Vector3.forward * Time.deltaTime * -300);
    }

    public override IEnumerator AnimateOut()
    {
        Spinner.gameObject.SetActive(false);

        var tweenOut = MainPanel.DOLocalMoveX(MainPanel.rect.width, 1.0f).SetEase(Ease.InExpo);
        yield return tweenOut.WaitForCompletion();
    }
}
