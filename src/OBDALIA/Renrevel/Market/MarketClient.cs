/*
 * Talks to the marketplace offers endpoints and defines the response shapes they return. GetOffers
 * turns a MarketOfferFilter into query parameters, sending only the fields that are set. CreateAsk
 * and CreateBid post a new offer wrapped under an "offer" key. GetOffer and CancelOffer address a
 * single offer by id, and GetWeeklySales reads per-weekday sale counts. Each request passes a
 * protected virtual hook, empty here, that receives the typed response for subclasses to act on.
 */
using System;
using System.Collections.Generic;

namespace OBDALIA.Renrevel.Market
{
	/// <summary>
	/// This list response carries Metadata alongside the Offers array.
	/// </summary>
	public class MarketOffersResponse<TMarketOffer, TMarketOfferData> where TMarketOffer : BaseMarketOffer<TMarketOfferData> {
		public MarketOffersResponse() { }

		public MarketOfferResponseMetadata Metadata { get; protected set; }
		public TMarketOffer[] Offers { get; protected set; }
	}

	public class MarketOfferResponse<TMarketOffer, TMarketOfferData> where TMarketOffer : BaseMarketOffer<TMarketOfferData> {
		public MarketOfferResponse() { }

		public TMarketOffer Offer { get; protected set; }
	}

	public class MarketWeeklySalesResponse {
		public MarketWeeklySalesResponse() { }

		public MarketWeeklySales[] Sales { get; protected set; }
	}

	/// <summary>
	/// Holds one weekday with its SoldCount.
	/// </summary>
	public class MarketWeeklySales {
		public MarketWeeklySales() { }

		public System.DayOfWeek DayOfWeek { get; protected set; }
		public int SoldCount { get; protected set; }
	}

	public class MarketClient<TServerMessage, TMarketOffer, TMarketOfferData> : BaseClient<TServerMessage>, IMarketClient<TMarketOffer, TMarketOfferData>
		where TServerMessage : class
		where TMarketOffer : BaseMarketOffer<TMarketOfferData> {
		public MarketClient() { }

		public IAsyncAPICall<MarketOffersResponse<TMarketOffer, TMarketOfferData>> GetOffers(MarketOfferFilter filter, Action<MarketOffersResponse<TMarketOffer, TMarketOfferData>> callback, Action<APIError> errorCallback) {
			// Only filter fields that are set become parameters. Null strings are left out, and
			// booleans are sent only when true, as "true". Numbers are sent only when above zero,
			// and enums only when not NONE, as their lowercased names. A filter with CardId "c1",
			// Limit 20 and nothing else set yields card_id=c1 and limit=20.
			var parameters = new Dictionary<string, string>();
			if (filter.AccountId != null) parameters["account_id"] = filter.AccountId;
			if (filter.CardId != null) parameters["card_id"] = filter.CardId;
			if (filter.CardInstanceId != null) parameters["card_instance_id"] = filter.CardInstanceId;
			if (filter.ExcludeMine) parameters["exclude_mine"] = filter.ExcludeMine.ToString().ToLower();
			if (filter.Limit > 0) parameters["limit"] = filter.Limit.ToString();
			if (filter.MetadataOnly) parameters["metadata_only"] = filter.MetadataOnly.ToString().ToLower();
			if (filter.OfferType != MarketOfferType.NONE) parameters["offer_type"] = filter.OfferType.ToString().ToLower();
			if (filter.Offset > 0) parameters["offset"] = filter.Offset.ToString().ToLower();
			if (filter.OrderType != MarketOrderType.NONE) parameters["order_type"] = filter.OrderType.ToString().ToLower();
			if (filter.SortField != MarketOfferSortField.NONE) {
				parameters["sort_field"] = filter.SortField.ToString().ToLower();
				// sort_dir is checked only inside the sort_field branch, so a direction given
				// without a sort field is dropped.
				if (filter.SortDir != MarketOfferSortDir.NONE) {
					parameters["sort_dir"] = filter.SortDir.ToString().ToLower();
				}
			};
			if (filter.Status != MarketOfferStatus.NONE) parameters["status"] = filter.Status.ToString().ToLower();
			return _connection.GetObject<MarketOffersResponse<TMarketOffer, TMarketOfferData>>("marketplace/offers", parameters, callback, errorCallback, OnGetOffersComplete);
		}

		public IAsyncAPICall<MarketOfferResponse<TMarketOffer, TMarketOfferData>> GetOffer(string offerId, Action<MarketOfferResponse<TMarketOffer, TMarketOfferData>> callback, Action<APIError> errorCallback) {
			string action = string.Format("marketplace/offers/{0}", offerId);
			return _connection.GetObject<MarketOfferResponse<TMarketOffer, TMarketOfferData>>(action, callback, errorCallback, OnGetOfferComplete);
		}

		public IAsyncAPICall<MarketOfferResponse<TMarketOffer, TMarketOfferData>> CreateAsk(string cardInstanceId, MarketOrderType orderType, int amount, Action<MarketOfferResponse<TMarketOffer, TMarketOfferData>> callback, Action<APIError> errorCallback) {
			// An ask names a specific card_instance_id, while a bid below names a card_id. Both
			// set offer_type themselves and wrap their fields as {"offer": {...}}. The enum values
			// are put in as objects, so their wire form depends on the connection's serializer.
			var offerData = new Dictionary<string, object>();
			offerData["card_instance_id"] = cardInstanceId;
			offerData["offer_type"] = MarketOfferType.ASK;
			offerData["order_type"] = orderType;
			offerData["amount"] = amount;
			var data = new Dictionary<string, object> {{"offer", offerData}};
			return _connection.UploadObject<MarketOfferResponse<TMarketOffer, TMarketOfferData>>("marketplace/offers", "POST", data, callback, errorCallback, OnCreateAskComplete);
		}

		public IAsyncAPICall<MarketOfferResponse<TMarketOffer, TMarketOfferData>> CreateBid(string cardId, MarketOrderType orderType, int amount, Action<MarketOfferResponse<TMarketOffer, TMarketOfferData>> callback, Action<APIError> errorCallback) {
			var offerData = new Dictionary<string, object>();
			offerData["card_id"] = cardId;
			offerData["offer_type"] = MarketOfferType.BID;
			offerData["order_type"] = orderType;
			offerData["amount"] = amount;
			var data = new Dictionary<string, object> {{"offer", offerData}};
			return _connection.UploadObject<MarketOfferResponse<TMarketOffer, TMarketOfferData>>("marketplace/offers", "POST", data, callback, errorCallback, OnCreateBidComplete);
		}

		public IAsyncAPICall<MarketOfferResponse<TMarketOffer, TMarketOfferData>> CancelOffer(string offerId, Action<MarketOfferResponse<TMarketOffer, TMarketOfferData>> callback, Action<APIError> errorCallback) {
			string action = string.Format("marketplace/offers/{0}", offerId);
			// Cancelling is a DELETE on the offer's path, and the reply carries the offer rather
			// than a deletion summary.
			return _connection.DeleteObject<MarketOfferResponse<TMarketOffer, TMarketOfferData>>(action, callback, errorCallback, OnCancelOfferComplete);
		}

		public IAsyncAPICall<MarketWeeklySalesResponse> GetWeeklySales(Action<MarketWeeklySalesResponse> callback, Action<APIError> errorCallback) {
			// The request takes no id and no parameters.
			string action = "marketplace/stats/weekly_sales";
			return _connection.GetObject<MarketWeeklySalesResponse>(action, callback, errorCallback, OnGetWeeklySalesComplete);
		}

		protected virtual void OnGetOffersComplete(MarketOffersResponse<TMarketOffer, TMarketOfferData> response) { }

		protected virtual void OnGetOfferComplete(MarketOfferResponse<TMarketOffer, TMarketOfferData> response) { }

		protected virtual void OnCreateAskComplete(MarketOfferResponse<TMarketOffer, TMarketOfferData> response) { }

		protected virtual void OnCreateBidComplete(MarketOfferResponse<TMarketOffer, TMarketOfferData> response) { }

		protected virtual void OnCancelOfferComplete(MarketOfferResponse<TMarketOffer, TMarketOfferData> response) { }

		protected virtual void OnGetWeeklySalesComplete(MarketWeeklySalesResponse response) { }
	}
}
