/*
 * Shows a modal message that resolves to a bool, laid out as Yes/No, a single OK, or a deeplink
 * panel that loads another scene. Configure picks one layout from the data and wires the visible
 * buttons to handlers that set _result and call Close. Yes, OK and the deeplink button yield true,
 * while No and the deeplink close button yield false.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenericPopup : BaseView<GenericPopupData, bool>
{
	#region State Machine

	// Child Reference Properties
	public Button YesButton;
	public Button OKButton;
	public Button NoButton;
	public TextMeshProUGUI TitleLabel;
	public TextMeshProUGUI MessageLabel;
	public GameObject DeeplinkOptions;
	public Button DeeplinkButton;
	public Button DeeplinkCloseButton;
	public TextMeshProUGUI DeeplinkButtonText;

	public GenericPopup() { }

	protected override bool DoesAndroidBackButtonForceClose()
	{
		// No = false
		// Yes = true
		return _data != null && _data.YesNo == false;
	}

	#endregion

	public override void Configure(GenericPopupData data)
	{
		base.Configure(data);
		TitleLabel.text = data.TitleText;
		MessageLabel.text = data.MessageText;

		// Deeplink takes priority over YesNo: any value other than NONE hides all three standard
		// buttons, whatever YesNo holds.
		if (data.Deeplink == DeeplinkOption.NONE)
		{
			// Setup the buttons for Yes/No OR OK
			DeeplinkOptions.SetActive(false);
			YesButton.gameObject.SetActive(data.YesNo);
			NoButton.gameObject.SetActive(data.YesNo);
			OKButton.gameObject.SetActive(!data.YesNo);

			YesButton.onClick.AddListener(OnAffirmativePressed);
			OKButton.onClick.AddListener(OnAffirmativePressed);
			NoButton.onClick.AddListener(OnNegativePressed);
		}
		else
		{
			// Setup the Deeplink panel
			DeeplinkButton.onClick.AddListener(OnDeeplink);
			DeeplinkCloseButton.onClick.AddListener(OnNegativePressed);
			DeeplinkOptions.SetActive(true);
			switch (Data.Deeplink)
			{
				case DeeplinkOption.PACK_OPENING:
					DeeplinkButtonText.text = "OPEN";
					break;

				case DeeplinkOption.TEAM_BUILDER:
					DeeplinkButtonText.text = "MANAGE";
					break;

				case DeeplinkOption.PLAYBOOK_BUILDER:
					DeeplinkButtonText.text = "PLAYBOOKS";
					break;
			}

			// Disable the Yes/No / OK buttons
			YesButton.gameObject.SetActive(false);
			NoButton.gameObject.SetActive(false);
			OKButton.gameObject.SetActive(false);
		}

		_clickBlockerAlphaOverride = 0.8f;
	}

	private void OnAffirmativePressed()
	{
		_result = true;
		Close();
	}

	private void OnNegativePressed()
	{
		_result = false;
		Close();
	}

	/// <summary>
	/// Deeplinks to another scene, but also closes this pop up.
	/// </summary>
	private void OnDeeplink()
	{
		// With no matching case no scene is loaded, but the popup still closes with a true result.
		switch (Data.Deeplink)
		{
			case DeeplinkOption.PACK_OPENING:
				SceneTransition.LoadScene("PackOpening", string.Empty);
				break;

			case DeeplinkOption.TEAM_BUILDER:
				SceneTransition.LoadScene("DeckManager", string.Empty);
				break;

			case DeeplinkOption.PLAYBOOK_BUILDER:
				SceneTransition.LoadScene("PlaybookManager", string.Empty);
				break;
		}
		// Close the dialog but after the scene change has begun
		_result = true;
		Close();
	}

	public override void OnDisplay(bool firstAppearance)
	{
	}

	public override void WillDestroy()
	{
	}

	/// <summary>
	/// Selects the scene the deeplink panel opens; NONE means the standard button layout is used
	/// instead.
	/// </summary>
	public enum DeeplinkOption
	{
		NONE, 
		TEAM_BUILDER, 
		PLAYBOOK_BUILDER, 
		PACK_OPENING
	}
}
