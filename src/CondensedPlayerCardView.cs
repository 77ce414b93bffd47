/*
 * A player card view variant that requests 512 images and exposes extra image and rarity stripe
 * slots; binding is left to the base view.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.NBAEngine.Models;

public class CondensedPlayerCardView : PlayerCardView {
	public RawImage CardImageTemp;
	public Image RarityStripe;

	protected override ImageSize ImageSize
	{
		get { return global::ImageSize.MEDIUM_512; }
	}

	public override void Bind( IPlayerCardData cardData, bool skipImage = false )
	{
		base.Bind(cardData, skipImage);
	}
}
