/*
 * Exposes card-market operations (active offers, single offers, cancellation, asks, bids and
 * creating orders) as asynchronous operations. Each public method hands an iterator to
 * this.AsyncOp. Each iterator starts one call on _marketClient and waits on it with this.WaitFor.
 * It then yields the response's offer or offers only when the call reports no error. The account
 * service is read only when listing the current account's active offers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CoreExtensions;
using TC;
using OBDALIA.Utils;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Market;

public abstract class MarketService<TLocalAccount, TRemoteAccount, TMarketOffer, TMarketOfferData> : 
    AuthenticatedBaseService<TLocalAccount>, 
    IMarketService<TMarketOffer, TMarketOfferData>
    where TLocalAccount : BaseLocalAccount
    where TRemoteAccount : BaseRemoteAccount
    where TMarketOffer : BaseMarketOffer<TMarketOfferData>
{
    /// <summary>
    /// Both dependencies carry the registry attribute and are never assigned in this class, so they
    /// must be set before any operation runs.
    /// </summary>
    [ObjectRegistryDependency]
    protected IMarketClient<TMarketOffer, TMarketOfferData> _marketClient;
    [ObjectRegistryDependency]
    protected IAccountService<TLocalAccount, TRemoteAccount> _accountService;
    
    protected MarketService()
    {
    }
    
    /// <summary>
    /// Each public method builds its iterator and passes it to AsyncOp. Because C# defers an
    /// iterator's body, no client call is made until that iterator is first advanced.
    /// </summary>
    public IAsyncOp<TMarketOffer[]> GetActiveOffers()
    {
        return this.AsyncOp<TMarketOffer[]>(GetActiveOffersCoroutine());
    }

    public IAsyncOp<TMarketOffer> GetOffer(string offerId)
    {
        return this.AsyncOp<TMarketOffer>(GetOfferCoroutine(offerId));
    }

    public IAsyncOp<TMarketOffer> CancelOffer(string offerId)
    {
        return this.AsyncOp<TMarketOffer>(CancelOfferCoroutine(offerId));
    }

    public IAsyncOp<TMarketOffer[]> GetCardAsks(string cardId)
    {
        return this.AsyncOp<TMarketOffer[]>(GetCardAsksCoroutine(cardId));
    }

    public IAsyncOp<TMarketOffer[]> GetCardBids(string cardId)
    {
        return this.AsyncOp<TMarketOffer[]>(GetCardBidsCoroutine(cardId));
    }

    public IAsyncOp<TMarketOffer> CreateCardAsk(string cardInstanceId, MarketOrderType orderType, int amount)
    {
        return this.AsyncOp<TMarketOffer>(CreateCardAskCoroutine(cardInstanceId, orderType, amount));
    }

    public IAsyncOp<TMarketOffer> CreateCardBid(string cardId, MarketOrderType orderType, int amount)
    {
        return this.AsyncOp<TMarketOffer>(CreateCardBidCoroutine(cardId, orderType, amount));
    }

    protected IEnumerator GetActiveOffersCoroutine()
    {
        // The account id is read when the iterator first runs, not when GetActiveOffers is called,
        // so an account must be available at that point.
        var filter = new MarketOfferFilter
        {
            Status = MarketOfferStatus.OPEN,
            AccountId = _accountService.Account.Id
        };
        var call = _marketClient.GetOffers(filter, null, null);
        yield return this.WaitFor(call);
        // When the call has an error, nothing follows the wait, so no offers are yielded.
        if (!call.HasError)
            yield return call.Response.Offers;
    }

    protected IEnumerator GetOfferCoroutine(string offerId)
    {
        var call = _marketClient.GetOffer(offerId, null, null);
        yield return this.WaitFor(call);
        if (!call.HasError)
            yield return call.Response.Offer;
    }

    protected IEnumerator CancelOfferCoroutine(string offerId)
    {
        var call = _marketClient.CancelOffer(offerId, null, null);
        yield return this.WaitFor(call);
        if (!call.HasError)
            yield return call.Response.Offer;
    }

    protected IEnumerator GetCardAsksCoroutine(string cardId)
    {
        // Open asks for the card from other accounts, ordered by ascending amount so the lowest
        // asking amount comes first.
        var filter = new MarketOfferFilter
        {
            Status = MarketOfferStatus.OPEN,
            CardId = cardId,
            OfferType = MarketOfferType.ASK,
            SortField = MarketOfferSortField.AMOUNT,
            SortDir = MarketOfferSortDir.ASC,
            ExcludeMine = true
        };
        var call = _marketClient.GetOffers(filter, null, null);
        yield return this.WaitFor(call);
        if (!call.HasError)
            yield return call.Response.Offers;
    }
    
    protected IEnumerator GetCardBidsCoroutine(string cardId)
    {
        // Mirrors the ask filter but orders bids by descending amount, so the highest bid comes
        // first.
        var filter = new MarketOfferFilter
        {
            Status = MarketOfferStatus.OPEN,
            CardId = cardId,
            OfferType = MarketOfferType.BID,
            SortField = MarketOfferSortField.AMOUNT,
            SortDir = MarketOfferSortDir.DESC,
            ExcludeMine = true
        };
        var call = _marketClient.GetOffers(filter, null, null);
        yield return this.WaitFor(call);
        if (!call.HasError)
            yield return call.Response.Offers;
    }

    /// <summary>
    /// Asks are created from a specific card instance id, while bids use the card id, as the
    /// parameter names of the two create methods show.
    /// </summary>
    protected IEnumerator CreateCardAskCoroutine(string cardInstanceId, MarketOrderType orderType, int amount)
    {
        var call = _marketClient.CreateAsk(cardInstanceId, orderType, amount, null, null);
        yield return this.WaitFor(call);
        if (!call.HasError)
            yield return call.Response.Offer;
    }

    protected IEnumerator CreateCardBidCoroutine(string cardId, MarketOrderType orderType, int amount)
    {
        var call = _marketClient.CreateBid(cardId, orderType, amount, null, null);
        yield return this.WaitFor(call);
        // Like every other operation here, the created offer is yielded only when the call
        // succeeded.
        if (!call.HasError)
            yield return call.Response.Offer;
    }
}
