/*
 * Shows an action card as a deck slot row with upper-cased name and effect text, and can resize
 * its cost diamond to the row height.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.NBAEngine.Models;


public class DeckSlotActionCardView : ActionCardView {

	public Image RarityStripe;
	public Image CardImageTrap;
	public TMPro.TextMeshProUGUI EffectInfo;
	public RectTransform SlotContents;
	public RectTransform ActionCostDiamond;
	public GameObject EffectBg;

	public override void Bind( IActionCardData cardData, bool skipImage = false )
	{
		base.Bind(cardData, skipImage);
		SetValue(Name, cardData.Name.ToUpper() );

		// The effect label is hidden when the card has no effect text, so the row shows no empty
		// label.
		if(!string.IsNullOrEmpty(cardData.Effect))
		{
			SetValue(EffectInfo, cardData.Effect.ToUpper() );
			EffectInfo.gameObject.SetActive(true);
		}
		else
			EffectInfo.gameObject.SetActive(false);

        EffectBg.SetActive(false);
	}

	public void ScaleDiamondStatsToHeight()
	{
		// scaleMod is the slot height over the diamond height; for example, a 100 high slot with a
		// 50 high diamond gives 2, which also scales the cost text.
		var scaleMod = SlotContents.rect.height / ActionCostDiamond.rect.height;

		ActionCostDiamond.sizeDelta = new Vector2(ActionCostDiamond.rect.height * scaleMod, ActionCostDiamond.rect.width * scaleMod);
		ActionCostDiamond.sizeDelta = new Vector2(ActionCostDiamond.sizeDelta.x, 150);

		Cost.transform.localScale = new Vector3(Cost.transform.localScale.x * scaleMod, Cost.transform.localScale.y * scaleMod, Cost.transform.localScale.z * scaleMod);
		// The name's left edge starts at half the diamond width so the text clears the diamond.
		Name.rectTransform.offsetMin = new Vector2(ActionCostDiamond.sizeDelta.x/2f, Name.rectTransform.offsetMin.y);
	}
}
