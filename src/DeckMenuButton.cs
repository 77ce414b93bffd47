/*
 * Menu button for one DeckManager card state. A press asks the DeckManager to switch to that state
 * through a coroutine. Highlight and Unhighlight show or hide the selected look by fading the
 * button image and recolouring the text. Presses are throttled for 0.4 seconds across all menu
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;

	public class DeckMenuButton : MonoBehaviour
	{
	public DeckManager.CardState CardState;
	public const float HIGHLIGHTED_FONT_VALUE = 150f;
	public const float UNHIGHLIGHTED_FONT_VALUE = 255f;
		
	public Button MenuButton;
	public Image ButtonImage;
	public GameObject BgExtension = null;
	public TMPro.TextMeshProUGUI ButtonName;
		
	private DeckManager _deckManager;
		
	private bool _isHighlighted = false;
	private float _startingGrayValue;

  /// <summary>
  /// Static, so one press blocks every DeckMenuButton, not just this one.
  /// </summary>
  private static bool PressEnabled = true;

	public void Init(DeckManager deckManager)
	{
		_deckManager = deckManager;
	}
		
	public void HandlePress()
	{
		if (PressEnabled)
		{
			StartCoroutine(_deckManager.HandleMenuButtonPress(CardState, false));
		}
		// Also runs for a blocked press, so every press schedules another ReenablePress 0.4 s
		// later.
		PressEnabled = false;
		Invoke ("ReenablePress", 0.4f);
	}

  public void ReenablePress()
  {
    PressEnabled = true;
  }
		
	public void Unhighlight()
	{
		_isHighlighted = false;
			
    // Keeps the image's RGB and sets alpha to 0, which hides it without losing its colour.
    ButtonImage.color = new Color(ButtonImage.color.r, ButtonImage.color.g, ButtonImage.color.b, 0f);
    if (BgExtension != null) BgExtension.SetActive(false);
		// 150/255 makes the unhighlighted text about 0.59 gray; Highlight uses 255/255, which is
		// white.
		SetFontColorValue(HIGHLIGHTED_FONT_VALUE);
	}
		
	public void Highlight()
	{
		_isHighlighted = true;
		ButtonImage.color = new Color(ButtonImage.color.r, ButtonImage.color.g, ButtonImage.color.b, 1f);
    if (BgExtension != null) BgExtension.SetActive(true);
    SetFontColorValue(UNHIGHLIGHTED_FONT_VALUE);
	}
		
	public bool IsHighlighted()
	{
		return _isHighlighted;
	}
		
	private void SetFontColorValue(float value)
	{
		value = value / UNHIGHLIGHTED_FONT_VALUE;
		ButtonName.color = new Color(value, value, value);
	}
}
