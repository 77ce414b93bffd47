/*
 * Abstracts an app store client: it queries product data by ID through success and error
 * callbacks, starts purchases for a ProductPurchaseRouter with per-call outcome callbacks, and
 * raises matching events for success, failure, cancellation and restored purchases.
 */
using System;
using System.Collections.Generic;
using OBDALIA.Renrevel.Purchase;

public interface IAppStoreClient
{
    event Action<string> PurchaseRestoredEvent;
    event Action<ProductPurchaseRouter, string> PurchaseSucceededEvent;
    event Action<ProductPurchaseRouter, string> PurchaseFailEvent;
    event Action<ProductPurchaseRouter, string> PurchaseCancelEvent;

    AppStore AppStore { get; }

    bool CanMakePayments();
    void RestorePurchases();
    void ForgetPendingPurchases();

    void RequestProductData(string[] IDs, Action<List<IAPInfo>> Callback, Action<string> ErrorCallback);
    void PurchaseProduct(ProductPurchaseRouter router, Action<ProductPurchaseRouter, string> OnSuccess, Action<ProductPurchaseRouter, string> OnFail, Action<ProductPurchaseRouter, string> OnCancelled);
}
