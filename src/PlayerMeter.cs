/*
 * Sizes two bars inside a background rect from a card's range values, with widths taken as
 * fractions of the background's current width. Offense draws two-point and three-point bars in
 * offense colours. Defense shows a single defense bar and restores the original background colour.
 */
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.NBAEngine.Models;

public class PlayerMeter : MonoBehaviour 
{
	public RectTransform Background;
	public RectTransform Normal;
	public RectTransform Bonus;
	public Color DefenseColor;
	public Color Offense2PtColor;
	public Color Offense3PtColor;
	/// <summary>
	/// This is nullable so the background's first colour is captured once, on the first Load, and
	/// restored on later defense loads after offense has recoloured it.
	/// </summary>
	private Color? defaultBackgroundColor;

	public void Load(IPlayerCardData card, PlayType playType)
	{
		if(defaultBackgroundColor == null)
			defaultBackgroundColor = Background.GetComponent<Image>().color;
		if(playType == PlayType.Offense)
		{
			// Normal covers the part outside the two-point range. For example, TwoPointRange 0.7
			// on a 200-unit background gives 60 units.
			Normal.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (1.0f - card.TwoPointRange) * Background.rect.width);
			Background.GetComponent<Image>().color = Offense2PtColor;
			Normal.GetComponent<Image>().color = Color.black;

			// Bonus gets half the three-point range as a width. For example, 0.4 on 200 units
			// gives 40.
			Bonus.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, card.ThreePointRange * 0.5f * Background.rect.width);
			Bonus.GetComponent<Image>().color = Offense3PtColor;
		}
		else
		{
			// On defense only the Normal bar is shown; Bonus is collapsed and the background restored.
			Normal.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, card.DefenseRange * Background.rect.width);
			Normal.GetComponent<Image>().color = DefenseColor;
			Bonus.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0f);
			Background.GetComponent<Image>().color = defaultBackgroundColor.Value;
		}
	}
}
