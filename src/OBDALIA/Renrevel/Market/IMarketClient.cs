/*
 * Market API client, generic over the offer type and its data. Each call takes success and error
 * callbacks and returns an IAsyncAPICall. Offer lookups, creation and cancellation answer with a
 * single-offer response. GetOffers applies a MarketOfferFilter and answers with a list.
 * GetWeeklySales returns a response that carries none of the offer generics.
 */
using System;
using OBDALIA.Renrevel.Card;
using OBDALIA.Utils;

namespace OBDALIA.Renrevel.Market
{
    // Interface methods that query the Renrevel Market API
    public interface IMarketClient<TMarketOffer, TMarketOfferData>
        where TMarketOffer : BaseMarketOffer<TMarketOfferData>
    {
        /// <summary>
        /// The filter object carries the selection criteria, while the callback receives the list
        /// response.
        /// </summary>
        IAsyncAPICall<MarketOffersResponse<TMarketOffer, TMarketOfferData>> GetOffers(MarketOfferFilter filter, Action<MarketOffersResponse<TMarketOffer, TMarketOfferData>> callback, Action<APIError> errorCallback);

        IAsyncAPICall<MarketOfferResponse<TMarketOffer, TMarketOfferData>> GetOffer(string offerId, 
                                                                                    Action<MarketOfferResponse<TMarketOffer, TMarketOfferData>> callback, 
                                                                                    Action<APIError> errorCallback);

        /// <summary>
        /// An ask names a specific card instance id, whereas CreateBid below takes a card id.
        /// </summary>
        IAsyncAPICall<MarketOfferResponse<TMarketOffer, TMarketOfferData>> CreateAsk(string cardInstanceId, 
                                                                                     MarketOrderType orderType, int amount,
                                                                                    Action<MarketOfferResponse<TMarketOffer, TMarketOfferData>> callback, 
                                                                                     Action<APIError> errorCallback);

        /// <summary>
        /// A bid is placed against a card id, with the order type and an integer amount.
        /// </summary>
        IAsyncAPICall<MarketOfferResponse<TMarketOffer, TMarketOfferData>> CreateBid(string cardId, 
                                                                                     MarketOrderType orderType, int amount,
                                                                                     Action<MarketOfferResponse<TMarketOffer, TMarketOfferData>> callback, 
                                                                                     Action<APIError> errorCallback);

        /// <summary>
        /// Cancellation addresses the offer by id and answers with the offer response.
        /// </summary>
        IAsyncAPICall<MarketOfferResponse<TMarketOffer, TMarketOfferData>> CancelOffer(string offerId,
                                                                                        Action<MarketOfferResponse<TMarketOffer, TMarketOfferData>> callback,
                                                                                        Action<APIError> errorCallback);

        /// <summary>
        /// Takes no arguments beyond the callbacks.
        /// </summary>
        IAsyncAPICall<MarketWeeklySalesResponse> GetWeeklySales(Action<MarketWeeklySalesResponse> callback,
                                                                Action<APIError> errorCallback);
    }
}
