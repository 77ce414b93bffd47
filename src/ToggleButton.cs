/*
 * A toggle that, when switched on, becomes non-interactable, shows its pressed sprite and tints
 * the listed graphics with SelectedColor. Switching it off restores the sprite captured in Awake
 * and applies DeselectedColor.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ToggleButton : Toggle
{
	Sprite _originalSprite;

	public Color SelectedColor;
	public Color DeselectedColor;
	public Graphic[] GraphicsToColorize;

	protected override void Awake()
	{
		base.Awake();

		_originalSprite = ((Image)targetGraphic).sprite;

		onValueChanged.AddListener(ValueChangedCallback);
	}

	void ValueChangedCallback(bool value)
	{
		interactable = !value;
	    image.sprite = value ? spriteState.pressedSprite : _originalSprite;

        foreach (var graphic in GraphicsToColorize)
        {
	        graphic.color = value ? SelectedColor : DeselectedColor;
	    }
	}
}
