/*
 * Toast views that slide a container into place, show a title and message, then close on their
 * own. Configure places the container above its resting spot by its own height and fills the text.
 * OnDisplay starts a timer that calls Close after Toast.DisplayTime seconds. AnimateIn waits for
 * any scene transition to finish and then slides the container down to the origin. AnimateOut
 * slides it back up.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using TMPro;

public abstract class BaseToastView<TInput, TOutput> : BaseView<TInput, TOutput> where TInput : BaseToastViewInput
{
    public RectTransform ToastContainer;

    public TextMeshProUGUI Title;

    public TextMeshProUGUI Message;

    protected Coroutine _clearCoroutine;

    /// <summary>
    /// Sealed, so subclasses keep this motion. For example, a height of 120 starts at (0, 120) and
    /// moves to (0, 0) over 1.5 seconds.
    /// </summary>
    public sealed override IEnumerator AnimateIn()
    {
        while(SceneTransition.InProgress) {
            yield return null;
        }

        yield return ToastContainer.DOAnchorPos(Vector2.zero, 1.5f).WaitForCompletion();
    }

    public sealed override IEnumerator AnimateOut()
    {
        float toastHeight = ToastContainer.sizeDelta.y;

        yield return ToastContainer.DOAnchorPos(new Vector2(0.0f, toastHeight), 0.75f).WaitForCompletion(); 
    }

    public override void Configure(TInput data)
    {
        base.Configure(data);

        float toastHeight = ToastContainer.sizeDelta.y;

        ToastContainer.anchoredPosition = new Vector2(0.0f, toastHeight);

        Title.text = _data.Title;
        Message.text = _data.Message;

        // Keeps the toast alive across scene loads, so a transition does not cut off its timer.
        DontDestroyOnLoad(gameObject);
    }

    public override void OnDisplay(bool firstAppearance)
    {
        _clearCoroutine = StartCoroutine(ClearToast());
    }

    public override void WillDestroy()
    {

    }

    /// <summary>
    /// Stored in _clearCoroutine, so the timed close can be stopped through it.
    /// </summary>
    protected IEnumerator ClearToast()
    {
        yield return new WaitForSeconds(Toast.DisplayTime);

        Close();
    }
}

public class BaseToastViewInput
{
    public string Title;
    public string Message;
}
