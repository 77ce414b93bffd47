/*
 * Extension methods that append action or player card instances to a GamePlayer's item lists,
 * keeping the cards already there and adding in enumeration order.
 */
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;

public static class GamePlayerExtensions
{
	public static void AddActionCards(this GamePlayer player, IEnumerable<ActionCardInstance> cards)
	{
		player.ActionCards.Items.AddRange(cards);
	}

	public static void AddPlayerCards(this GamePlayer player, IEnumerable<PlayerCardInstance> cards)
	{
		player.PlayerCards.Items.AddRange(cards);
	}
}
