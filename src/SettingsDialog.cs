/*
 * Settings dialog. Configure shows the concede button only when InGame is set, stretches the
 * dialog's rect to its anchors at unit scale, and hooks up four buttons. Resume closes the dialog.
 * Options opens the options view and then closes this one. Logout quits the application.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsData
{
	public bool InGame;
}

public class SettingsDialog : BaseView<SettingsData, bool>
{
    private bool _InGame;

	public Button ConcedeButton;
	public Button ResumeButton;
	public Button OptionsButton;
	public Button LogoutButton;

    public override void Configure(SettingsData data)
    {
        base.Configure(data);
        _InGame = data.InGame;
		ConcedeButton.gameObject.SetActive (_InGame);

        var transform = base.transform as RectTransform;
        // Zero offsets make the rect fill exactly the area set by its anchors.
        transform.offsetMin = Vector2.zero;
        transform.offsetMax = Vector2.zero;
        transform.localScale = Vector3.one;


		ConcedeButton.onClick.AddListener (OnConcede);
		ResumeButton.onClick.AddListener (OnResume);
		OptionsButton.onClick.AddListener (OnOptions);
		LogoutButton.onClick.AddListener (OnLogout);
    }

    public override void OnDisplay(bool firstAppearance)
    {

    }

    public override void WillDestroy()
    {

    }

	public void OnConcede() {
		
	}

	public void OnResume() {
		Close();
	}

	public void OnOptions() {
		// The options view is displayed before this dialog closes.
		DialogManager.Instance.Display<bool, bool>( DialogManagerViews.OPTIONS_VIEW, true );
		Close();
	}

	public void OnLogout() {
		Application.Quit();
	}
}
