/*
 * Fills an action-deck button. The base class wires up the click callback. The first card's Media
 * name then picks a condensed texture from Resources, the deck name becomes the title and the card
 * count becomes the info text.
 */
using System;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Common.Extensions;


	public class ActionDeckSelector : DeckSelector<ActionCardInstance, ActionCard, ActionCardDeck>
	{
		public RawImage Icon;
		public TextMeshProUGUI Title;
		public TextMeshProUGUI Info;

		public override void Setup( ActionCardDeck deck, Action<ActionCardDeck> callback )
		{
			base.Setup( deck, callback );

			if( deck.Items.Count > 0 )
			{
				string card = deck.Items[0].Media;
				Icon.texture = Resources.Load<Texture>( string.Format( "Textures/Cards/Action/Condensed/{0}", card ) );
			}
			else
			{
				Icon.enabled = false;
			}

			Title.text = deck.Name;

			int numActionCards = deck.Items.Count;
			// The count appears on both sides of the slash, so a five-card deck reads "5/5".
			Info.text = string.Format( "{0}/{0}", numActionCards );
		}
	}
