/*
 * A generic deck button. Setup hooks the button to OnClick and stores the deck and callback, and
 * each click hands that stored deck back to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Common.Extensions;
using OBDALIA.NBAEngine.Models;


	public class DeckSelector<TCardInstance, TCard,TDeck> : MonoBehaviour  
		where TCardInstance : CardInstance<TCard>
		where TCard : Card, new()
		where TDeck : CardDeck<TCardInstance, TCard>
	{
		public Button SelectButton;

		private TDeck _deckModel;
		private Action<TDeck> _onClickCallback;

		public virtual void Setup( TDeck deck, Action<TDeck> callback )
		{
			SelectButton.onClick.AddListener( OnClick );

			this._deckModel = deck;
			this._onClickCallback = callback;
		}

		public void OnClick()
		{
			// Setup must run first, because before it the callback is null and this call throws.
			_onClickCallback( _deckModel );
		}
	}
