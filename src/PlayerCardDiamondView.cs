/*
 * A small diamond view of a player card. It takes its background team from the owning player's
 * deck and can ignore async image loads once its image comes from an atlas.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.CCGEngine.Web;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;



public class PlayerCardDiamondView : PlayerCardView 
{
	private bool _atlased = false;
	public void SetImageAtlased()
	{
		_atlased = true;
	}

	protected override ImageSize ImageSize
	{
		get { return global::ImageSize.SMALL_256; }
	}

	protected override void SetBackground(CardViewType viewType, string teamId, int rarity)
	{
		RPlayerCardInstance card = CardData as RPlayerCardInstance;
		// The passed teamId is replaced, so the deck's team always sets the background; this needs
		// CardData to be an RPlayerCardInstance.
		teamId = card.Player.PlayerDeck.Deck.TeamId;
		base.SetBackground( viewType, teamId, rarity );

	}

	protected override void OnImageLoaded(Texture texture, object mediaId)
	{
		if(_atlased)
			return;
		base.OnImageLoaded(texture, mediaId);
	}
}
