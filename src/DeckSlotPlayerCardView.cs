/*
 * Shows a player card as a deck slot row. It builds a rich-text name and shows a rarity stripe
 * only for rarity above 1. It can also fit the stat diamond and its offense and defense labels to
 * the row height.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.NBAEngine.Models;


public class DeckSlotPlayerCardView : PlayerCardView {

	public RawImage CardImageTemp;
	public Image RarityStripe;
	public RectTransform SlotContents;
	public RectTransform PlayerStatsDiamond;

	public override void Bind( IPlayerCardData cardData, bool skipImage = false )
	{
		base.Bind(cardData, skipImage);
		
		int whiteSpaceIndex = cardData.Name.IndexOf( ' ' );

		string nameText = string.Empty;
		// A display name wins and is used as given, without upper-casing; otherwise a name with no
		// space is bolded whole, and a spaced name is split at its first space with only the
		// remainder bolded.
		if(!string.IsNullOrEmpty(cardData.DisplayName))
			nameText = "<b>" + cardData.DisplayName + "</b>";
		else if(whiteSpaceIndex < 0)
			nameText = "<b>" + cardData.Name.ToUpper() + "</b>";
		else
		{
			// For example, "Ab Cd Ef" splits at index 2 into "Ab" and "Cd Ef", giving "AB <b> CD
			// EF</b>".
			string firstName = cardData.Name.Substring( 0, whiteSpaceIndex );
			string lastName = cardData.Name.Substring( whiteSpaceIndex + 1 );
			nameText = firstName.ToUpper() + " <b> " + lastName.ToUpper() + "</b>";
		}

		SetValue(Name, nameText );

		if(RarityStripe != null)
		{
			if(CardData.Rarity > 1)
			{
				var color = NBAUtil.GetRarityColor( CardData.Rarity );
				RarityStripe.color = color;
				RarityStripe.gameObject.SetActive(true);
			}
			else
				RarityStripe.gameObject.SetActive(false);
		}
	}

	public void ScaleDiamondStatsToHeight()
	{
		// scaleMod is taken before resizing, so it compares the slot height with the diamond's old
		// height; the diamond then becomes a square with sides equal to the slot height.
		var scaleMod = SlotContents.rect.height / PlayerStatsDiamond.rect.height;
		PlayerStatsDiamond.sizeDelta = new Vector2(SlotContents.rect.height, SlotContents.rect.height);

		Offense.transform.localScale = new Vector3(Offense.transform.localScale.x * scaleMod, Offense.transform.localScale.y * scaleMod, Offense.transform.localScale.z * scaleMod);
		// Only the x of each label position is scaled, so labels spread sideways with the diamond
		// and keep their vertical place.
		Offense.transform.localPosition = new Vector3(Offense.transform.localPosition.x * scaleMod, Offense.transform.localPosition.y, Offense.transform.localPosition.z);
		Defense.transform.localScale = new Vector3(Defense.transform.localScale.x * scaleMod, Defense.transform.localScale.y * scaleMod, Defense.transform.localScale.z * scaleMod);
		Defense.transform.localPosition = new Vector3(Defense.transform.localPosition.x * scaleMod, Defense.transform.localPosition.y, Defense.transform.localPosition.z);

		Name.rectTransform.offsetMin = new Vector2(PlayerStatsDiamond.sizeDelta.x/2f, Name.rectTransform.offsetMin.y);
		Cost.rectTransform.offsetMin = new Vector2(PlayerStatsDiamond.sizeDelta.x/2f, Cost.rectTransform.offsetMin.y);
	}

	protected override ImageSize ImageSize
	{
		get { return global::ImageSize.MEDIUM_512; }
	}
}
