/*
 * Fixes the generic market service's type arguments and exposes it as IMarketService.
 */
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Market;

public class MarketService : MarketService<Account, Peer, MarketOffer, MarketOfferData>, IMarketService
{
}
