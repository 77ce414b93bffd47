/*
 * Shows a restart screen and then reloads the app from its splash scene. RestartApp stores an
 * optional title and message in a static field and loads the "Restart" scene. That scene's Awake
 * resets the registry root, wires the button and shows any stored text. A click disables the
 * button, refreshes the registry bindings, waits for any scene transition to finish, then loads
 * "Splash".
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using OBDALIA.ObjectRegistry;

public class RestartController : MonoBehaviour {
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI MessageLabel;
    public Button RestartButton;

    /// <summary>
    /// Static so it survives the scene load; it stays set until the next RestartApp call, which
    /// clears it when called without data.
    /// </summary>
    protected static DisplayData _displayData;

    public class DisplayData
    {
        public DisplayData(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; protected set; }
        public string Message { get; protected set; }
    }

    public static void RestartApp(DisplayData data = null)
    {
        _displayData = data;

        SceneTransition.LoadSceneImmediately("Restart");
    }

    public void Awake()
    {
        Registry.ResetRoot();

        RestartButton.onClick.AddListener(OnClick);

        if (null != _displayData)
        {
            TitleLabel.text = _displayData.Title;
            MessageLabel.text = _displayData.Message;
        }
    }

    protected void OnClick()
    {
        RestartButton.enabled = false;

        StartCoroutine(Restart());
    }

    protected IEnumerator Restart()
    {
        Registry.RefreshBindings();

        // Loading while another transition is still running is avoided by polling once per frame
        // until InProgress clears.
        while(SceneTransition.InProgress)
        {
            yield return null;
        }

        SceneTransition.LoadSceneImmediately("Splash");
    }
}
