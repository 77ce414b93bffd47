/*
 * Shows a title, a message and a spinning indicator while an async operation runs. The popup
 * closes itself when that operation finishes or when the stack manager has a queue. OnDisplay
 * starts two coroutines: one rotates the spinner until the view is closed, and one polls the
 * operation each frame.
 */
using System.Collections;
using System.Collections.Generic;
using OBDALIA.Utils;
using TMPro;
using UnityEngine;

public class WaitMessagePopup : BaseView<WaitMessagePopup.InputData, bool>
{
    public class InputData
    {
        /// <summary>
        /// The setters are protected, so the values are fixed by the constructor unless a subclass
        /// changes them.
        /// </summary>
        public string Title { get; protected set; }
        public string Message { get; protected set; }
        public IAsyncOp WaitOp { get; protected set; }

        public InputData(string title, string message, IAsyncOp waitOp)
        {
            Title = title;
            Message = message;
            WaitOp = waitOp;
        }
    }

    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI MessageLabel;
    public GameObject LoadingSpinner;

    public override void Configure(InputData data)
    {
        base.Configure(data);
        var rt = this.gameObject.GetComponent<RectTransform>();
        // Zero sizeDelta makes the rect the same size as its anchor area.
        rt.sizeDelta = Vector2.zero;
        rt.transform.localScale = Vector3.one;

        TitleLabel.text = data.Title;
        MessageLabel.text = data.Message;
    }

    public override void OnDisplay(bool firstAppearance)
    {
        StartCoroutine(AnimateSpinner());
        StartCoroutine(WaitForOp());
    }

    protected IEnumerator WaitForOp()
    {
        // With no WaitOp this coroutine ends at once and the popup does not close itself.
        if (_data.WaitOp != null)
        {
            // This checks once per frame. Either condition ends the wait.
            while (!_data.WaitOp.Done && !_stack.Manager.HasQueue)
            {
                yield return null;
            }

            Close();
        }
    }

    protected IEnumerator AnimateSpinner()
    {
        while (!_closed)
        {
            // Rotating about -z at 300 degrees per second, scaled by frame time, turns the spinner
            // clockwise as seen on screen. It stops once _closed is set.
            LoadingSpinner.transform.Rotate(Vector3.forward * Time.deltaTime * -300.0f);
            yield return null;
        }
    }

    public override void WillDestroy()
    {
    }
}
