/*
 * Adapts the generic deck select dialog to player cards. It gives the path of the selector prefab
 * and hands each selector its deck and selection callback.
 */
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.NBAEngine.Models;
using Pathfinding.Serialization.JsonFx;
using Pathfinding.Serialization;
using System;

public class PlayerDeckSelectDialog : DeckSelectDialog<PlayerCardInstance, PlayerCard, PlayerDeckSelectData, PlayerCardDeck>
{
	protected override string _prefabPath
	{
		get
		{
			return "Prefabs/DialogUI/Misc/PlayerDeckSelector";
		}
	}

	protected override void SetupSelectorObject(GameObject selectorObject, PlayerCardDeck deck, Action<PlayerCardDeck> callback)
	{
		var playerDeckSelector = selectorObject.GetComponent<PlayerDeckSelector>();
		playerDeckSelector.Setup(deck, callback);
	}
}

/// <summary>
/// Adds nothing of its own and passes the deck array to the base data.
/// </summary>
public class PlayerDeckSelectData : DeckSelectData<PlayerCardInstance, PlayerCard, PlayerCardDeck>
{
	public PlayerDeckSelectData(PlayerCardDeck[] deckList) : base(deckList)
	{
	}
}
