/*
 * Google Play implementation of the store client. Initialize subscribes to the billing plugin's
 * events and starts it with the key. When billing is reported as supported, purchases are enabled
 * and any inventory query requested before that reply is run. A successful inventory query turns
 * each SKU into an IAPInfo and hands the list to the stored callback once. It then consumes
 * purchases tagged with the consumable payload and records the rest for RestorePurchases.
 * Purchases go through the base queue; the awaiting-verification event wraps the purchase data and
 * signature into a JSON receipt for FinishPurchase.
 */
using System;
using System.Collections.Generic;
using OBDALIA.Renrevel.Purchase;
using OBDALIA.Renrevel.Purchase.Jsonp;
using OBDALIA.Renrevel.Purchase.Utils;
using UnityEngine;
using GooglePlayPurchaseProtocol = OBDALIA.Renrevel.Purchase.Jsonp.GooglePlayPurchaseProtocol;
using OBDALIA.Utils;

public class GoogleAppStoreClient : BaseAppStoreClient
{
	/// <summary>
	/// Payload attached to each purchase. Inventory and purchase-success handlers compare it to
	/// decide whether to consume the product.
	/// </summary>
	protected const string CONSUMABLE_PAYLOAD = "consume";
	protected const string NON_CONSUMABLE_PAYLOAD = "nonconsume";

	/// <summary>
	/// Becomes true on billing-supported or inventory success, and false on billing-not-supported
	/// or product info failure. CanMakePayments returns it.
	/// </summary>
	protected bool _GoogleBillingEnabled;
	/// <summary>
	/// Set by either billing reply; until then, product data requests are deferred.
	/// </summary>
	protected bool _GoogleBillingResponded;
	/// <summary>
	/// Set when product data is requested before any billing reply, so OnBillingSupported can
	/// replay the query.
	/// </summary>
	protected bool _GooglePendingInventoryQuery;

    /// <summary>
    /// Non-consumable purchases seen in inventory results, appended on every successful query and
    /// replayed by RestorePurchases.
    /// </summary>
    protected List<GooglePurchase> GooglePurchasesMade = new List<GooglePurchase>();

    protected string[] ProductInfoIds;

    protected string m_Key =
        "YOUR_GOOGLE_PLAY_LICENSE_KEY";

    public override AppStore AppStore
    {
        get { return AppStore.GOOGLEPLAY; }
    }

    public override bool CanMakePayments()
    {
        return _GoogleBillingEnabled;
    }

    public override void RestorePurchases()
    {
        if (GooglePurchasesMade != null)
        {
            foreach (GooglePurchase purchase in GooglePurchasesMade)
            {
                // Keeps the text after the last '.'; "com.game.pack_classic" gives "pack_classic",
                // and an id with no '.' is kept whole because LastIndexOf returns -1.
                string localId = purchase.productId.Substring(purchase.productId.LastIndexOf('.') + 1);
                OnPurchaseRestored(localId);
            }
        }
    }

	public override void HandleConsumablePurchase(string productId)
	{
		if (CanMakePayments())
		{
			GoogleIAB.consumeProduct(productId);
		}
	}

	protected override void Initialize()
	{
		GoogleIABManager.billingSupportedEvent += OnBillingSupported;
		GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;

		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnGoogleIABPurchaseVerification;
        GoogleIABManager.purchaseSucceededEvent += OnGooglePurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += OnPurchaseFail;

        GoogleIABManager.consumePurchaseFailedEvent += OnGoogleConsumeFail;

        GoogleIAB.init(m_Key);
	}

	protected override void InternalRequestProductData(string[] IDs, Action<List<IAPInfo>> Callback, Action<string> ErrorCallback)
	{
	    // Stored so a query requested before billing answers can be replayed with the same IDs.
	    ProductInfoIds = IDs;
	    
        // Three cases: billing enabled queries now; no reply yet defers the query; billing already
        // refused does nothing.
        if (_GoogleBillingEnabled)
        {
            GoogleIABManager.queryInventorySucceededEvent += HandleGoogleIABManagerqueryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += OnProductInfoFails;

            GoogleIAB.queryInventory(IDs);
        }
        else if (!_GoogleBillingResponded)
        {
            _GooglePendingInventoryQuery = true;
        }
	}

	/// <summary>
	/// Disabling billing here makes CanMakePayments false until a later inventory success or
	/// billing-supported reply.
	/// </summary>
	protected override void OnProductInfoFails(string error)
	{
	    _GoogleBillingEnabled = false;
        GoogleIABManager.queryInventorySucceededEvent -= HandleGoogleIABManagerqueryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= OnProductInfoFails;
    }

	protected override void InternalPurchaseProduct(ProductPurchaseRouter router, Action<ProductPurchaseRouter, string> OnSuccess, Action<ProductPurchaseRouter, string> OnFail, Action<ProductPurchaseRouter, string> OnCancelled)
	{
		// With billing off, no callbacks are subscribed and no store request is made.
		if (CanMakePayments())
		{
            base.InternalPurchaseProduct(router, OnSuccess, OnFail, OnCancelled);
            GoogleIAB.purchaseProduct(router.AppStoreProductId, router.Consumable ? CONSUMABLE_PAYLOAD : NON_CONSUMABLE_PAYLOAD);
		}
	}

	#region Utils

	protected void OnBillingSupported()
	{
        Logger.Log("GoogleAppStoreClient.OnBillingSupported()");

	    _GoogleBillingResponded = true;
		_GoogleBillingEnabled = true;
        
        GoogleIAB.setAutoVerifySignatures(false);

	    // Replays the deferred query with the IDs stored by InternalRequestProductData.
	    if (_GooglePendingInventoryQuery)
        {
            GoogleIABManager.queryInventorySucceededEvent += HandleGoogleIABManagerqueryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += OnProductInfoFails;

            GoogleIAB.queryInventory(ProductInfoIds);
        }
	}

    protected void OnBillingNotSupported(string reason)
	{
        Logger.Log("GoogleAppStoreClient.OnBillingNotSupported()");
	    
        _GoogleBillingResponded = true;
        _GoogleBillingEnabled = false;

        // A deferred query is reported as a product info failure, which also unsubscribes the
        // inventory handlers.
        if (_GooglePendingInventoryQuery)
        {
            OnProductInfoFails(reason);
        }
    }

    protected void HandleGoogleIABManagerqueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
    {
        Logger.Log("GoogleAppStoreClient.HandleGoogleIABManagerqueryInventorySucceededEvent() product count: "+products.Count);

        // Re-enables billing even after an earlier failure.
        _GoogleBillingEnabled = true;

        var list = new List<IAPInfo>();
        foreach (var info in products)
        {
            list.Add(new IAPInfo(info));
            Logger.Log(info.ToString());
        }

        if (ProductInfoCallback != null)
        {
            ProductInfoCallback(list);
        }

        // Cleared so one request's callback is used only once.
        ProductInfoCallback = null;

        GoogleIABManager.queryInventorySucceededEvent -= HandleGoogleIABManagerqueryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= OnProductInfoFails;

        // Purchases tagged with the consumable payload are consumed; all others are kept for
        // RestorePurchases.
        foreach (var purchase in purchases)
        {
            if (purchase.developerPayload == CONSUMABLE_PAYLOAD)
            {
                HandleConsumablePurchase(purchase.productId);
            }
            else
            {
                GooglePurchasesMade.Add(purchase);
            }
        }
    }

    /// <summary>
    /// Only consumption happens here; the receipt reaches callers through the verification event.
    /// </summary>
    protected void OnGooglePurchaseSucceeded(GooglePurchase purchase)
    {
        if (purchase.developerPayload == CONSUMABLE_PAYLOAD)
        {
            HandleConsumablePurchase(purchase.productId);
        }
    }

    protected void OnGoogleConsumeFail(string error)
    {
    }

	protected void OnGoogleIABPurchaseVerification(string purchaseData, string signature)
	{
		// Braces are doubled for String.Format. purchaseData goes in unquoted, so it must already
		// be JSON; data {"orderId":"1"} with signature "abc" gives { "product_data":
		// {"orderId":"1"}, "signature": "abc" }, which FinishPurchase then Base64-encodes.
		var receipt = String.Format("{{ \"product_data\": {0}, \"signature\": \"{1}\" }}",
                purchaseData, signature);
		FinishPurchase(receipt);
	}
	#endregion
}
