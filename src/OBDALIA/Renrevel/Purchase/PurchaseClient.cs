using System;
using System.Collections.Generic;
using JsonFx.Json;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Pack;
using OBDALIA.Renrevel.ScheduledPVE;

namespace OBDALIA.Renrevel.Purchase
{
    /// <summary>
    /// Everything a purchase delivered. Any of these members may be absent depending on what the
    /// product grants.
    /// </summary>
    public class PurchaseResult<TCardPack>
        where TCardPack : BaseCardPack
    {
        public PurchaseResult()
        {

        }

        public TCardPack[] Packs { get; protected set; }

        public Dictionary<string, int> Currencies { get; protected set; }
        
        public ScheduledPVE.ScheduledPVE ScheduledPVE { get; protected set; }
        
        public global::CardCollection Collection { get; protected set; }
    }

    public class PurchaseResponse<TCardPack> 
        where TCardPack : BaseCardPack
    {
        public PurchaseResponse()
        {

        }

        /// <summary>
        /// JSON key "purchase_results" maps onto Result; the attribute name is what must match the
        /// server.
        /// </summary>
        [JsonName("purchase_results", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public PurchaseResult<TCardPack> Result { get; protected set; }
    }

    /// <summary>
    /// An IAP redemption returns the same delivery results plus the stored store record under
    /// "purchase".
    /// </summary>
    public class IAPRedemptionResponse<TCardPack> : PurchaseResponse<TCardPack>
        where TCardPack : BaseCardPack
    {
        public IAPRedemptionResponse()
        {

        }

        [JsonName("purchase", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public IAPRecord Record { get; protected set; }
    }

    public class IAPRecord
    {
        public IAPRecord()
        {

        }

        public string Id { get; protected set; }
        public string AccountId { get; protected set; }
        public DateTime PurchaseDate { get; protected set; }
        public int Quantity { get; protected set; }
        public Dictionary<string,object> Receipt { get; protected set; }
        public IAPStatus Status { get; protected set; }
        public AppStore Store { get; protected set; }
        /// <summary>
        /// Server field "txn_id" is mapped explicitly because it does not follow the property name.
        /// </summary>
        [JsonName("txn_id", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public string TransactionId { get; protected set; }
        public string ProductId { get; protected set; }
        public DateTime CreatedAt { get; protected set; }
        public DateTime UpdatedAt { get; protected set; }
    }

    public class PurchaseClient<TServerMessage, TCardPack> : BaseClient<TServerMessage>, IPurchaseClient<TCardPack>
        where TServerMessage : class
        where TCardPack : BaseCardPack
    {
        public PurchaseClient() 
        {
 
        }

        /// <summary>
        /// Purchases a product that may have a in-game system cost (e.g. gold).
        /// This method always results in immediate product delivery, including cards.  Check 
        /// logs for more information.
        /// </summary>
        public IAsyncAPICall<PurchaseResponse<TCardPack>> PurchaseProduct(string productId, object productData, int quantity, Action<PurchaseResponse<TCardPack>> callback, Action<APIError> errorCallback) 
        {
            // The product id goes into the URL path; only the data and quantity travel in the
            // body.
            Dictionary<string,object> actionData = new Dictionary<string, object>() { { "data", productData }, { "quantity", quantity }, };
            string action = string.Format("products/{0}/purchases", productId);

            return _connection.UploadObject(action, "POST", actionData, callback, errorCallback, OnPurchaseProductCompleted);
        }

        /// <summary>
        /// Called in two situations: 
        /// 1) To redeem a recent purchase directly from the Android or iOS app (API appStore = GOOGLE or APPLE).
        /// 2) To redeem multiple purchases from the game's persistence mechanism (API appStore IGNORE).  This version
        /// of API is used when the game connects to iTunes or Google Play or stores does not accurately track state
        /// and the app stores have purchases that Renrevel is not aware of.
        /// </summary>
        /// <param name="appStore">The app store of the receipt.  Either GOOGLE, APPLE or IGNORE.</param>
        /// <param name="receipt">Encrypted data corresponding to the google or Apple receipt.  Do not pass if appStore == IGNORE</param>
        /// <param name="productData">Arbitrary id of the product purchased.  Do not pass if appStore == IGNORE.</param>
        public IAsyncAPICall<IAPRedemptionResponse<TCardPack>> RedeemIAP(AppStore appStore, string receipt, object productData, Action<IAPRedemptionResponse<TCardPack>> callback, Action<APIError> errorCallback) 
        {
            // The store is sent as its lowercased enum name. For IGNORE the receipt and data are
            // still included as keys, just null.
            Dictionary<string,object> actionData = new Dictionary<string, object>() { { "store", appStore.ToString().ToLower() }, { "store_receipt", receipt }, { "data", productData } };
            return _connection.UploadObject("purchases", "POST", actionData, callback, errorCallback, OnRedeemIAPCompleted);
        }

        protected virtual void OnPurchaseProductCompleted(PurchaseResponse<TCardPack> response){}
        protected virtual void OnRedeemIAPCompleted(IAPRedemptionResponse<TCardPack> response){}
    }
}
