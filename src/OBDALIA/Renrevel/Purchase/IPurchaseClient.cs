/*
 * Purchase API client, the IAP status enum and the app store enum. Products are bought by id with
 * extra data and a quantity. Store purchases are redeemed with the store kind and a receipt
 * string.
 */
using System;
using OBDALIA.Renrevel.Pack;

namespace OBDALIA.Renrevel.Purchase
{
    // Interface methods that query the Renrevel Purchase API
    public interface IPurchaseClient<TCardPack> where TCardPack : BaseCardPack
    {
        IAsyncAPICall<PurchaseResponse<TCardPack>> PurchaseProduct(string productId, object productData, int quantity, Action<PurchaseResponse<TCardPack>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<IAPRedemptionResponse<TCardPack>> RedeemIAP(AppStore appStore, string receipt, object productData, Action<IAPRedemptionResponse<TCardPack>> callback, Action<APIError> errorCallback);
    }

    public enum IAPStatus
    {
        PENDING,
        VERIFIED,
        FAILED
    }

    // The different store types
    public enum AppStore
    {
        NONE,
        IOS,
        GOOGLEPLAY,
        OSX
    }
}
