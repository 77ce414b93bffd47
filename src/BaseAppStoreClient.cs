/*
 * Runs one store purchase at a time and queues the rest. PurchaseProduct either starts a purchase,
 * subscribing the caller's callbacks to the success, fail and cancel events through
 * InternalPurchaseProduct, or queues the request while another router is active. A coroutine
 * started in Awake waits for the active router to clear and then replays the oldest queued
 * request. Subclasses report outcomes through FinishPurchase or OnPurchaseFail, which raise the
 * matching event, drop every subscriber and free the active slot. Awake must run first, since it
 * creates the queue and calls the subclass's Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using OBDALIA.Renrevel.Purchase;
using OBDALIA.Utils;

public abstract class BaseAppStoreClient : MonoBehaviour, IAppStoreClient
{
    public abstract AppStore AppStore { get; }

    /// <summary>
    /// Queue of requests waiting for the active purchase to end; first in, first out, since
    /// MonitorPendingPurchases always takes index 0.
    /// </summary>
    protected List<PendingPurchase> _pendingPurchases;

    /// <summary>
    /// Router of the purchase in flight; while non-null, new requests are queued and the monitor
    /// waits. FinishPurchase, OnPurchaseFail and ForgetPendingPurchases set it back to null.
    /// </summary>
    protected ProductPurchaseRouter _activeRouter;

    /// <summary>
    /// Stored by RequestProductData so subclasses can deliver product data when the store answers
    /// later.
    /// </summary>
    protected Action<List<IAPInfo>> ProductInfoCallback;
    protected Action<string> ProductInfoFailCallback;

	protected class PendingPurchase
	{
		public ProductPurchaseRouter Router;
		public Action<ProductPurchaseRouter, string> OnSuccess;
		public Action<ProductPurchaseRouter, string> OnFail;
		public Action<ProductPurchaseRouter, string> OnCancelled;
	}

	/// <summary>
	/// Set to PURCHASE on every PurchaseProduct call, including replays from the queue.
	/// </summary>
	protected Context _context = Context.NONE;

	protected enum Context
	{
		NONE,
		PURCHASE,
		RESTORE
	}

    public event Action<string> PurchaseRestoredEvent;

    public event Action<ProductPurchaseRouter, string> PurchaseSucceededEvent;
    public event Action<ProductPurchaseRouter, string> PurchaseFailEvent;
    public event Action<ProductPurchaseRouter, string> PurchaseCancelEvent;

    public abstract bool CanMakePayments();
    public abstract void RestorePurchases();

    public virtual void HandleConsumablePurchase(string productId)
    {
    }

    /// <summary>
    /// Drops every queued request, unsubscribes all outcome callbacks and frees the active slot, so
    /// the next request starts at once.
    /// </summary>
    public void ForgetPendingPurchases()
    {
        ClearPurchaseEvents();
        _pendingPurchases = new List<PendingPurchase>();
        _activeRouter = null;
    }

    public void RequestProductData(string[] IDs, Action<List<IAPInfo>> Callback, Action<string> ErrorCallback)
    {
        ProductInfoCallback = Callback;
        ProductInfoFailCallback = ErrorCallback;
        InternalRequestProductData(IDs, Callback, ErrorCallback);
    }

    protected abstract void InternalRequestProductData(string[] IDs, Action<List<IAPInfo>> Callback, Action<string> ErrorCallback);
    protected abstract void OnProductInfoFails(string error);

    /// <summary>
    /// Example: A starts while B and C are queued; after A's outcome clears _activeRouter, the
    /// monitor starts B, then C after B's outcome.
    /// </summary>
    public void PurchaseProduct(ProductPurchaseRouter router, Action<ProductPurchaseRouter, string> OnSuccess, Action<ProductPurchaseRouter, string> OnFail, Action<ProductPurchaseRouter, string> OnCancelled)
	{
        _context = Context.PURCHASE;
	    // Queued callbacks are not subscribed yet, so they never fire for the outcome of the
	    // purchase that is in flight.
	    if (_activeRouter != null)
	    {
            PendingPurchase pending = new PendingPurchase();
            pending.Router = router;
            pending.OnSuccess = OnSuccess;
            pending.OnFail = OnFail;
            pending.OnCancelled = OnCancelled;
            _pendingPurchases.Add(pending);
            return;
	    }	        
        _activeRouter = router;
		InternalPurchaseProduct(router, OnSuccess, OnFail, OnCancelled);
	}
		
    protected void OnPurchaseRestored(string stringParam)
    {
        if (PurchaseRestoredEvent != null)
        {
            PurchaseRestoredEvent(stringParam);
        }
    }

    protected void OnPurchaseSucceeded(ProductPurchaseRouter router, string receipt)
    {
        if (PurchaseSucceededEvent != null)
        {
            PurchaseSucceededEvent(router, receipt);
        }
    }

    protected void OnPurchaseFailed(ProductPurchaseRouter router, string error)
    {
        if (PurchaseFailEvent != null)
        {
            PurchaseFailEvent(router, error);
        }
    }

    protected void OnPurchaseCanceled(ProductPurchaseRouter router, string error)
    {
        if (PurchaseCancelEvent != null)
        {
            PurchaseCancelEvent(router, error);
        }
    }

    /// <summary>
    /// Sets the events to null, which removes every subscriber, not only those added by
    /// InternalPurchaseProduct.
    /// </summary>
    protected void ClearPurchaseEvents()
    {
        PurchaseSucceededEvent = null;
        PurchaseFailEvent = null;
        PurchaseCancelEvent = null;
    }

    /// <summary>
    /// Runs for the component's lifetime. It polls every 0.25s while a purchase is active, then
    /// starts at most one queued request and waits 1s. PurchaseProduct sets _activeRouter again, so
    /// the inner loop blocks until that purchase ends.
    /// </summary>
    protected IEnumerator MonitorPendingPurchases()
    {
        while (true)
        {
            while (_activeRouter != null)
            {
                yield return new WaitForSeconds(0.25f);
            }
            if (_pendingPurchases != null && _pendingPurchases.Count > 0)
            {
                PendingPurchase pendingPurchase = _pendingPurchases[0];
                // Removed before the replay; _activeRouter is null here, so PurchaseProduct starts
                // it directly instead of queuing it again.
                _pendingPurchases.RemoveAt(0);
                PurchaseProduct(pendingPurchase.Router, pendingPurchase.OnSuccess, pendingPurchase.OnFail, pendingPurchase.OnCancelled);
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Events are cleared after each outcome, so only the current purchase's callbacks are
    /// subscribed.
    /// </summary>
    protected virtual void InternalPurchaseProduct(ProductPurchaseRouter router, Action<ProductPurchaseRouter, string> OnSuccess, Action<ProductPurchaseRouter, string> OnFail, Action<ProductPurchaseRouter, string> OnCancelled)
    {
        PurchaseSucceededEvent += OnSuccess;
        PurchaseFailEvent += OnFail;
        PurchaseCancelEvent += OnCancelled;
    }

    /// <summary>
    /// The receipt is UTF-8 encoded and then Base64 encoded; for example "ab" becomes bytes 61 62
    /// and then "YWI=".
    /// </summary>
    protected void FinishPurchase(string receipt)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(receipt);
        receipt = Convert.ToBase64String(bytes);
		
        // Raised before the clear, so subscribers still receive the active router.
        OnPurchaseSucceeded(_activeRouter, receipt);

        ClearPurchaseEvents();
        _activeRouter = null;
    }

    protected void OnPurchaseFail(string error)
    {
        Logger.LogError(error);

        OnPurchaseFailed(_activeRouter, error);

        ClearPurchaseEvents();
        _activeRouter = null;
    }

    /// <summary>
    /// Note: The second argument for this delegate is the http response code of the request
    /// if supported by the store. It's not used so far.
    /// </summary>
    protected void OnPurchaseFail(string error, int response)
    {
        OnPurchaseFail(error);
    }

    /// <summary>
    /// The queue must exist before the monitor coroutine and any purchase call touch it.
    /// </summary>
    void Awake()
    {
		_pendingPurchases = new List<PendingPurchase>();
        Initialize();
        StartCoroutine(MonitorPendingPurchases());
    }

    /// <summary>
    /// Original source: http://stackoverflow.com/a/13795979
    /// </summary>
    public T CastDelegate<T>(Delegate source) where T : class
    {
        // A null source returns null instead of throwing.
        if (source == null)
        {
            return null;
        }

        Delegate[] delegates = source.GetInvocationList();

        // Each target and method pair is rebuilt as T, so T must be a delegate type with a
        // compatible signature or CreateDelegate throws. A multicast source is rebuilt entry by
        // entry and then recombined.
        if (delegates.Length == 1)
        {
            return (T)(object)Delegate.CreateDelegate(typeof(T), delegates[0].Target, delegates[0].Method);
        }

        for (int i = 0; i < delegates.Length; i++)
        {
            delegates[i] = Delegate.CreateDelegate(typeof(T), delegates[i].Target, delegates[i].Method);
        }

        return (T)(object)Delegate.Combine(delegates);
    }

    protected abstract void Initialize();
}
