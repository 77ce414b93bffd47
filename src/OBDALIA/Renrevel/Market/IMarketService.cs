/*
 * Market service layer, also a registry client and status-reporting service. It returns IAsyncOp
 * results holding offers directly instead of response objects. Card-level queries split asks from
 * bids, and creation keeps the client's distinction between a card instance id for asks and a card
 * id for bids.
 */
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

namespace OBDALIA.Renrevel.Market
{
    public interface IMarketService<TMarketOffer, TMarketOfferData> : IObjectRegistryClient, IService
        where TMarketOffer : BaseMarketOffer<TMarketOfferData>
    {
        IAsyncOp<TMarketOffer[]> GetActiveOffers();
        IAsyncOp<TMarketOffer> GetOffer(string offerId);
        IAsyncOp<TMarketOffer> CancelOffer(string offerId);
        IAsyncOp<TMarketOffer[]> GetCardAsks(string cardId);
        IAsyncOp<TMarketOffer[]> GetCardBids(string cardId);
        IAsyncOp<TMarketOffer> CreateCardAsk(string cardInstanceId, MarketOrderType orderType, int amount);
        IAsyncOp<TMarketOffer> CreateCardBid(string cardId, MarketOrderType orderType, int amount);
    }
}
