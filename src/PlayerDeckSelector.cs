/*
 * Binds a player-card deck to a select button through the generic deck selector. Its Setup only
 * forwards to the base, which registers the click handler and stores the deck and callback.
 */
using System;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

using Common.Extensions;


	public class PlayerDeckSelector : DeckSelector<PlayerCardInstance, PlayerCard, PlayerCardDeck>
	{
		public Image Icon;
		public Text Title;
		public Text Info;

		public override void Setup( PlayerCardDeck deck, Action<PlayerCardDeck> callback )
		{
			base.Setup( deck, callback );
		}
	}
