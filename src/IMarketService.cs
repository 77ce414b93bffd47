/*
 * Closes the generic market service interface over MarketOffer and MarketOfferData types.
 */
using OBDALIA.Renrevel.Market;

public interface IMarketService : IMarketService<MarketOffer, MarketOfferData>
{
}
