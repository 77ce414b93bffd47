/*
 * Gives a card pack's type from its card series in the data cache, or "pack_unknown" when no
 * series is found.
 */
using OBDALIA.Data;
using TC.Data;
using OBDALIA.Renrevel.Pack;
using OBDALIA.Contests;

public class CardPack : BaseCardPack
{
	public string PackType
	{
		get
		{
			var series = DataCache.Find<CardSeries>(CardSeriesId);

			if (series != null)
			{
				return series.PackType;
			}
			return "pack_unknown";
		}
	}
}
