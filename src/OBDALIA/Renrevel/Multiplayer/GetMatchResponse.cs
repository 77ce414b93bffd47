/*
 * Wraps a single match, typed as TMatch, in its Match property.
 */
using JsonFx.Json;
using OBDALIA.Data;
using OBDALIA.Game;

namespace OBDALIA.Renrevel.Multiplayer
{
	public class GetMatchResponse<TMatch, TAccountData> where TMatch : BaseMatch<TAccountData> {
		public GetMatchResponse() { }

		public TMatch Match { get; protected set; }
	}
}
