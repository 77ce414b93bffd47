/*
 * Runs the store: startup loads the cached product catalogue into a map, then asks the app store
 * client for details of every product flagged InStore, and each failed request schedules a retry
 * after 30 seconds. Purchase branches on currency: IAP products go through the app store and then
 * have their receipt redeemed by the purchase client, while other products go straight to the
 * purchase client. Each attempt gets a fresh GUID that is stamped on all of its analytics events.
 * The IAP info map stays null until the first load succeeds and is shared by price lookups and
 * analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using TC.AppConfig;
using TC.Data;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Pack;
using OBDALIA.Renrevel.Purchase;
using OBDALIA.ObjectRegistry;
using OBDALIA.Social;
using OBDALIA.Utils;
using static OBDALIA.Utils.Logger;
using UnityEngine;
using TC.StateStack;
using TC.Analytics;
using OBDALIA.Contests;
using CoreExtensions;

/// <summary> Productographicish service </summary>
/// <typeparam name="TLocalAccount"> Local account type </typeparam>
/// <typeparam name="TProduct"> Product type </typeparam>
/// <typeparam name="TProductData"> Product data type </typeparam>
/// <typeparam name="TCardPack"> Card pack type </typeparam>
public abstract class StoreService<TLocalAccount, TProduct, TProductData, TCardPack> : BaseService, IStoreService<TProduct, TProductData, TCardPack>
	where TLocalAccount : BaseLocalAccount
	where TProduct : BaseProduct<TProductData>
	where TProductData : class
	where TCardPack : BaseCardPack {

    #region Protected Fields

	/// <summary>
	/// Marked for the object registry to supply; nothing in this class assigns these fields, so
	/// every method here relies on them being set before it runs.
	/// </summary>
	[ObjectRegistryDependency]
	protected IPurchaseClient<TCardPack> _purchaseClient = null;

	[ObjectRegistryDependency]
	protected FacebookService _fbService = null;
	
	[ObjectRegistryDependency]
	protected IAnalyticsService _analytics = null;

	[ObjectRegistryDependency]
	protected IStaticDataService _staticData = null;

	[ObjectRegistryDependency]
	protected AppSettings _appSettings = null;

	[ObjectRegistryDependency]
	protected IAppStoreClient _appStoreClient = null;

	/// <summary>
	/// Built once in Initialize; until then GetProduct returns null for any id.
	/// </summary>
	protected Dictionary<string, TProduct> _products;

	/// <summary>
	/// Keyed by StoreId and null until the first successful load, so lookups fall back to
	/// non-localized values before then.
	/// </summary>
	protected Dictionary<string, IAPInfo> _iapInfo;

    #endregion

    #region Protected Methods

	protected override IEnumerator Initialize() {
		// LoadIAPInfo reads this map, so it must be built before the coroutine starts.
		_products = DataCache.Find<TProduct>().ToMap();

		// Load IAP info, this is normally pretty fast, but if it fails
		// we'll retry in 30 seconds
		StartCoroutine( LoadIAPInfo() );
		// Returns without waiting for IAP info, so early price strings use the "$" fallback.
		yield break;
	}

	/// <summary>
	/// Delay is in seconds: 0 on the first call, 30 on each retry from OnIAPInfoLoadFailed.
	/// </summary>
	protected IEnumerator LoadIAPInfo( int delay = 0 ) {
		if ( delay > 0 ) {
			yield return new WaitForSeconds( delay );
		}

		var productsInStore = new List<TProduct>( _products.Values );

		// Only InStore products are requested, each converted to its app store id through
		// GetAppStoreProductId.
		string[] productIds = productsInStore.FindAll(
			x => x.InStore ).
			ConvertAll<string>(
				x => GetAppStoreProductId( x.Id ) ).
			ToArray();

		// Exactly one of the two callbacks ends this attempt; the failure callback starts the next
		// one.
		_appStoreClient.RequestProductData( productIds, OnIAPInfoLoaded, OnIAPInfoLoadFailed );
	}

	/// <summary>
	/// Callback for successfully loaded IAP info from app store
	/// </summary>
	/// <param name="info">Info.</param>
	protected void OnIAPInfoLoaded( List<IAPInfo> info ) {
		// A new dictionary replaces the old one on each success; two entries with the same StoreId
		// would make Add throw.
		_iapInfo = new Dictionary<string, IAPInfo>();
		info.ForEach( x => _iapInfo.Add( x.StoreId, x ) );
	}

	/// <summary>
	/// Callback for failure loading IAP info from app store
	/// </summary>
	/// <param name="error">Error.</param>
	protected void OnIAPInfoLoadFailed( string error ) {
		LogError.Invoke( "Failed to load IAP product info: " + error );
		// Retries with no limit on the number of attempts.
		StartCoroutine( LoadIAPInfo( 30 ) );
	}

    #endregion
    
    #region Public Methods

	public TProduct GetProduct( string id ) {
		// Gives null both before Initialize and for unknown ids, instead of throwing.
		return _products == null || !_products.ContainsKey( id ) ? null : _products[id];
	}

	public string GetAppStoreProductId( string productId ) {
		// Lowercased store name, a dot, then the id with hyphens removed; for example, a store
		// printing as "Store" and id "a-b-c" give "store.abc".
		return _appStoreClient.AppStore.ToString().ToLower() + "." + productId.Replace( "-", string.Empty );
	}

	public IAPInfo GetIAPInfo( string id ) {
		// Accepts either a raw product id or one already converted: the key is tried as given
		// first, then in its converted form.
		if ( _iapInfo != null ) {
			if ( _iapInfo.ContainsKey( id ) ) {
				return _iapInfo[ id ];
			} else if ( _iapInfo.ContainsKey( GetAppStoreProductId( id ) ) ) {
				return _iapInfo[ GetAppStoreProductId( id ) ];
			}
		}

		return null;
	}

	public string GetLocalizedPriceString( TProduct product ) {
		var info = GetIAPInfo( product.Id );
		if ( info != null ) {
			// Symbol and price are joined with no space, e.g. "€" and "0.99" give "€0.99".
			return info.CurrencySymbol + info.Price;
		}

		// Fallback when no store info exists, e.g. a price of 1.99 gives "$1.99" regardless of the
		// product's currency.
		return "$" + product.NonLocalizedPrice;
	}
		
	/// <summary>
	/// Purchase the specified product.
	/// </summary>
	/// <param name="product">Product</param>
	/// <param name="productData">Optional product data</param>
	public IAsyncOp<Purchase<TCardPack>> Purchase( TProduct product, object productData = null ) {
		// A null product yields a null op, not a FAILED Purchase, so callers must check.
		if ( product == null ) {
			return null;
		}

		IEnumerator purchase;
		if ( product.Currency == CurrencyType.IAP ) {
			purchase = PurchaseIAPCoroutine( product, productData );
		} else {
			purchase = PurchaseProductCoroutine( product, productData );
		}
			
		// Both coroutines end by yielding a single Purchase, the type this op carries.
		return this.AsyncOp<Purchase<TCardPack>>( purchase );;
	}

	protected IEnumerator PurchaseProductCoroutine( TProduct product, object productData ) {
		// Shared by every analytics event of this attempt, so they can be joined later.
		var purchaseId = Guid.NewGuid().ToString();
		// Quantity is fixed at 1; the callbacks are null because the call is awaited below.
		var call = _purchaseClient.PurchaseProduct( product.Id, productData, 1, null, null );
		yield return this.WaitFor( call );
			
		if ( !call.HasError ) {
			TrackPurchaseCompleted( purchaseId, product );
			yield return new Purchase<TCardPack>( PurchaseStatus.SUCCESSFUL, call.Response.Result );
		} else {
			TrackPurchaseFailed( purchaseId, product, PurchaseStatus.FAILED, call.Error.Message );
			yield return new Purchase<TCardPack>( PurchaseStatus.FAILED );
		}
	}

	protected IEnumerator PurchaseIAPCoroutine( TProduct product, object productData ) {
		// Fails early with no analytics events when the app store reports that payments are
		// unavailable.
		if ( !_appStoreClient.CanMakePayments() ) {
			LogError.Invoke( "Cannot make payments in app store: " + _appStoreClient.AppStore );
			yield return new Purchase<TCardPack>( PurchaseStatus.FAILED );
			yield break;
		}
		
		var purchaseId = Guid.NewGuid().ToString();
		// Carries the product id, its app store id and the consumable flag; the three callbacks
		// below resolve it.
		var router = new ProductPurchaseRouter( product.Id, GetAppStoreProductId( product.Id ), product.Consumable );
		_appStoreClient.PurchaseProduct( router, OnIAPSuccess, OnIAPFail, OnIAPCancelled );
		
		// Suspends until the router's Purchase is set, which the callbacks request through
		// ResolvePurchase.
		yield return this.WaitUntil( () => router.Purchase != null );
		
		switch ( router.Purchase.Result ) {
			case PurchaseStatus.SUCCESSFUL:
			{
				TrackIAPSucceeded( purchaseId, product );
				// The store payment alone does not finish the purchase: the receipt is redeemed,
				// and only a successful redemption gives SUCCESSFUL.
				var call = _purchaseClient.RedeemIAP( _appStoreClient.AppStore, router.Purchase.Receipt, productData, null, null );
				yield return this.WaitFor( call );
				if ( !call.HasError ) {
					TrackPurchaseCompleted( purchaseId, product );
					yield return new Purchase<TCardPack>( PurchaseStatus.SUCCESSFUL, call.Response.Result );
				} else {
					// Here the store charge succeeded but redemption did not, so the receipt and
					// HTTP status are recorded before FAILED is returned.
					TrackIAPRedemptionFailed( purchaseId, product, router.Purchase.Receipt, call.Error.Message, call.Error.StatusCode );
					TrackPurchaseFailed( purchaseId, product, PurchaseStatus.FAILED, "Product redemption failed" );
					yield return new Purchase<TCardPack>( PurchaseStatus.FAILED );
				}

				break;
			}

			case PurchaseStatus.FAILED:
			{
				// A store failure records both the IAP-level event and the general purchase_failed
				// event.
				TrackIAPFailed( purchaseId, product, router.Purchase.Error );
				TrackPurchaseFailed( purchaseId, product, PurchaseStatus.FAILED, "IAP failed" );
				yield return new Purchase<TCardPack>( PurchaseStatus.FAILED );
				break;
			}

			case PurchaseStatus.CANCELLED:
			{
				// Cancellation also emits purchase_failed, but with CANCELLED status and result.
				TrackIAPCancelled( purchaseId, product );
				TrackPurchaseFailed( purchaseId, product, PurchaseStatus.CANCELLED, "IAP cancelled" );
				yield return new Purchase<TCardPack>( PurchaseStatus.CANCELLED );
				break;
			}
		}
	}

	protected void TrackIAPSucceeded( string purchaseId, TProduct product ) {
		var properties = CreateProductParams( product );
		properties[ "purchase_id" ] = purchaseId;
		_analytics.Track( "iap_succeeded", properties, true );
	}

	protected void TrackIAPFailed( string purchaseId, TProduct product, string error ) {
		var properties = CreateProductParams( product );
		properties[ "purchase_id" ] = purchaseId;
		properties[ "error" ] = error;
		_analytics.Track( "iap_failed", properties, true );
	}

	protected void TrackIAPCancelled( string purchaseId, TProduct product ) {
		var properties = CreateProductParams( product );
		properties[ "purchase_id" ] = purchaseId;
		_analytics.Track( "iap_cancelled", properties, true );
	}

	protected void TrackIAPRedemptionFailed( string purchaseId, TProduct product, string receiptString, string error, HttpStatusCode statusCode ) {
		var properties = CreateProductParams( product );
		properties[ "purchase_id" ] = purchaseId;
		properties[ "error" ] = error;
		properties[ "receipt" ] = receiptString;
		// Cast so the status is sent as a number.
		properties[ "status_code" ] = (int)statusCode;
		_analytics.Track( "iap_redemption_failed", properties, true );
	}

	protected void TrackPurchaseCompleted( string purchaseId, TProduct product ) {
		var properties = CreateProductParams( product );
		properties[ "purchase_id" ] = purchaseId;
		// Lets one event name cover both purchase paths.
		properties[ "is_iap" ] = product.Currency == CurrencyType.IAP;
		_analytics.Track( "purchase_completed", properties, true );
		
		// Track purchase for Facebook Analytics
		// We track it here since we lose the details after redemption
		// (i.e. can't distinguish between extra currency and extra id)
		var info = GetIAPInfo( GetAppStoreProductId( product.Id ) );
		// The Facebook event is sent only when store info exists and its price string parses as a
		// float; otherwise only the main analytics event goes out.
		if ( info != null ) {
			float priceAmount = 0;
			if ( float.TryParse( info.Price, out priceAmount ) ) {
				string currencyCode = info.CurrencyCode;
				_fbService.TrackPurchase( priceAmount, currencyCode, properties );
			}
		}
	}

	protected void TrackPurchaseFailed( string purchaseId, TProduct product, PurchaseStatus status, string error ) {
		var properties = CreateProductParams( product );
		properties[ "purchase_id" ] = purchaseId;
		properties[ "status" ] = status;
		properties[ "is_iap" ] = product.Currency == CurrencyType.IAP;
		properties[ "error" ] = error;
		_analytics.Track( "purchase_failed", properties, true );
	}

	protected Dictionary<string, object> CreateProductParams( TProduct product ) {
		var properties = new Dictionary<string, object>();

		// A null product yields an empty dictionary, to which callers still add their own keys.
		if ( product != null ) {
			properties[ "product_id" ] = product.Id;
			properties[ "product_name" ] = product.Name;
			properties[ "product_category" ] = product.ProductCategory;
			properties[ "product_quantity" ] = product.Quantity;
			properties[ "product_type" ] = product.Type;

			// IAP products report the price as USD together with the tier; other products report
			// the price and their currency type.
			if ( product.Currency == CurrencyType.IAP ) {
				properties[ "product_price_usd" ] = product.NonLocalizedPrice;
				properties[ "product_price_tier" ] = product.PriceTier;

				// try to grab local price information, if not found we'll 
				// only use the USD info, as this may just be a development 
				// scenario.
				var info = GetIAPInfo( GetAppStoreProductId( product.Id ) );
				// Local price and currency are added only when the store supplied a non-empty
				// currency code.
				if ( info != null && !string.IsNullOrEmpty( info.CurrencyCode ) ) {
					properties[ "product_price_local" ] = info.Price;
					properties[ "currency" ] = info.CurrencyCode;
				}
			} else {
				properties[ "product_price" ] = product.NonLocalizedPrice;
				properties[ "currency" ] = product.Currency;
			}
		}

		return properties;
	}

	#endregion

	#region InAppPurchase callbacks
	protected void OnIAPSuccess( ProductPurchaseRouter router, string receiptString ) {
		// Only the success path passes a receipt; the fail and cancel paths pass the error
		// instead.
		router.ResolvePurchase( PurchaseStatus.SUCCESSFUL, receiptString, null );
	}

	protected void OnIAPFail( ProductPurchaseRouter router, string error ) {
		router.ResolvePurchase( PurchaseStatus.FAILED, null, error );
	}

	protected void OnIAPCancelled( ProductPurchaseRouter router, string error ) {
		router.ResolvePurchase( PurchaseStatus.CANCELLED, null, error );
	}
	
    #endregion
}
