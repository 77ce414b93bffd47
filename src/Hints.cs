/*
 * Returns one of six fixed hint strings, picked at random on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Hints
{
	public static string GetHint(string id = null)
	{
		List<string> list = new List<string>();
		list.Add("YOU CAN PURCHASE ADDITIONAL PACKS OF CARDS FROM THE STORE.");
		list.Add("DOMINATE IN SEASON PLAY TO GET UNIQUE CARDS.");
		list.Add("WIN 45 GAMES TO QUALIFY FOR THE PLAYOFFS IN SEASONS.");
		list.Add("THE COLOR OF A CARD'S FRAME INDICATES ITS RARITY.");
		list.Add("PLAY RANKED, LEAGUE CHALLENGE, AND SEASONS TO EARN COINS.");
		list.Add("USE ACTION CARDS TO GAIN AN EDGE IN A MATCH-UP.");
		// The integer Range excludes its upper bound, so index is 0 to 5.
		int index = UnityEngine.Random.Range(0, list.Count);
		return list[index];
	}
}
