/*
 * An in-game menu whose result is true only when the player concedes. Every exit goes through
 * Close, which clears the shared paused flag first. Options opens the options popup and then
 * closes this menu, and the debug panel freezes game time while it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameMenuView : BaseView<bool, bool>
{
	public Button BackButton;
	public Button ConcedeButton;
	public Button OptionsButton;
	public Button ResumeButton;
	public GameObject DebugDisplay;
	public Button DebugCloseButton;

	protected override bool DoesAndroidBackButtonForceClose()
	{
		return true;
	}

	public override void Configure(bool data)
	{
		base.Configure(data);

		ConcedeButton.onClick.AddListener(OnConcede);
		OptionsButton.onClick.AddListener(OnOptions);
		BackButton.onClick.AddListener(OnResume);
		ResumeButton.onClick.AddListener(OnResume);

		DebugDisplay.SetActive(false);
		DebugCloseButton.onClick.AddListener(CloseDebug);
	}

	public void OnConcede()
	{
		_result = true;
		Close();
	}

	public void OnOptions()
	{
		PopupManager.Instance.Display<bool, bool>(PopupManagerViews.OPTIONS_VIEW, true);
		Close();
	}

	public void OnResume()
	{
		Close();
	}

	protected void CloseDebug()
	{
		ShowHideDebugDisplay(false);
	}

	public void ShowHideDebugDisplay(bool show)
	{
		DebugDisplay.SetActive(show);
		// A time scale of 0 stops scaled time while the debug panel is up; hiding the panel sets
		// it to 1, not to whatever scale was there before.
		Time.timeScale = show ? 0 : 1;
	}

	public override void OnDisplay(bool firstAppearance)
	{
	}

	public override Coroutine Close()
	{
		StateHandler.Instance.IsPaused = false;
		return base.Close();
	}

	public override void WillDestroy()
	{
	}
}
