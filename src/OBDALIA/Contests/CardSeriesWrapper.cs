/*
 * Wraps an array of card series under a single property for serialization.
 */
using System;

namespace OBDALIA.Contests
{
	[Serializable]
	public class CardSeriesWrapper
	{
		public CardSeries[] CardSeries { get; set; }
	}
}
