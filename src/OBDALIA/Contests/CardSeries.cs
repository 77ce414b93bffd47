/*
 * Card series record, referenceable by Id through IIdReferenceable. It also holds fixed ids for
 * known series and the two accepted OpeningType values.
 */
using System;

using TC.Data;

using Newtonsoft.Json;

namespace OBDALIA.Contests
{
	[Serializable]
	public class CardSeries : IIdReferenceable
	{
		public const string CLASSIC_SERIES_ID = "6c8cac99-7377-42fd-b0d2-7e199f7476b3";
		public const string STARTER_PLAYER_SERIES_ID = "d4c03d1f-2e36-4a9a-bfe0-6cc8d80338c2";
		public const string STARTER_ACTION_SERIES_ID = "f1b35cb7-6795-447f-8467-5cf22e92c3cb";
		public const string SEASONS_SERIES_ID = "f5571abc-fd66-4fc7-bee1-80241f7231a4";

		/// <summary>
		/// Values compared against OpeningType; the property itself is a plain string and accepts
		/// anything.
		/// </summary>
		public const string OPENING_TYPE_DEFAULT = "default";
		public const string OPENING_TYPE_SPECIAL = "special";

		public string Id { get; protected set; }
		public string PackType { get; protected set; }
		public string Name { get; protected set; }
		public string OpeningType { get; protected set; }
	}
}
