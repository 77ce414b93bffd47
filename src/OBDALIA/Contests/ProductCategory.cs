/*
 * Holds string constants naming product categories: starter packs, common currency, classic packs
 * and specials. The class has no instance members.
 */
using TC.Data;

using UnityEngine;
using Newtonsoft.Json;



namespace OBDALIA.Contests
{
	public class ProductCategory
	{
		public const string PACK_STARTER_PLAYER = "pack_starter_player";
		public const string PACK_STARTER_ACTION = "pack_starter_action";
		public const string COMMON_CURRENCY = "common_currency";
		public const string PACK_CLASSIC = "pack_classic";
		public const string SPECIALS = "specials";
	}
}
