using TMPro;
using UnityEngine.UI;

/// <summary>
/// The tutorial message (TUTORIAL_VIEW): a title and text closed by its close button or by one of
/// two option buttons; the result is true only for the second option.
/// </summary>
public class TutorialView : BaseView<TutorialViewData, bool>
{
	public TextMeshProUGUI TitleLabel;
	public TextMeshProUGUI MessageLabel;
	public Button CloseButton;
	public Button Option1Button;
	public Button Option2Button;
	public TextMeshProUGUI Option1Label;
	public TextMeshProUGUI Option2Label;

	public override void Configure(TutorialViewData data)
	{
		base.Configure(data);
		TitleLabel.text = data.Title;
		MessageLabel.text = data.Message;
		Option1Label.text = data.Option1Text;
		Option2Label.text = data.Option2Text;

		CloseButton.gameObject.SetActive(data.ShowCloseButton);
		Option1Button.gameObject.SetActive(data.HasOptionButtons);
		Option2Button.gameObject.SetActive(data.HasOptionButtons);
		CloseButton.onClick.AddListener(() => OnPressed(false));
		Option1Button.onClick.AddListener(() => OnPressed(false));
		Option2Button.onClick.AddListener(() => OnPressed(true));

		Modal = !data.AllowClickThroughs;
		if (data.BackgroundAlpha >= 0)
		{
			_clickBlockerAlphaOverride = data.BackgroundAlpha;
		}
	}

	private void OnPressed(bool result)
	{
		_result = result;
		Close();
	}

	public override void OnDisplay(bool firstAppearance)
	{
	}

	public override void WillDestroy()
	{
	}
}
