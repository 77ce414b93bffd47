/*
 * Keeps a local cache of the account's card collections, keyed by id, and its card packs, grouped
 * by card series id, filled through the collection and pack clients. Initialize starts both
 * refreshes together and polls once per frame until both finish, throwing if either fails. A call
 * with isPaused false reruns both refreshes once the service is ready. Create, update and
 * single-collection refresh store the returned collection in their success callbacks and raise
 * CardCollectionUpdated, delete only removes the entry, and opening a pack drops it from its
 * series list and raises PacksUpdated with the new count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreExtensions;
using TC.Analytics;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Card;
using OBDALIA.Renrevel.Collection;
using OBDALIA.Renrevel.Pack;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using UnityEngine;

public class InventoryService<TLocalAccount, TCardPack, TCardCollection, TCardCollectionProps, TCardReference> :
    AuthenticatedBaseService<TLocalAccount>,
    IInventoryService<TCardPack, TCardCollection, TCardCollectionProps, TCardReference>
    where TLocalAccount : BaseLocalAccount
    where TCardPack : BaseCardPack
    where TCardCollection : BaseCardCollection<TCardCollectionProps, TCardReference>
    where TCardReference : BaseCardReference
{
    public event Action<TCardCollection> CardCollectionUpdated;
    public event Action<string, int> PacksUpdated;

    [ObjectRegistryDependency]
    protected ICollectionClient<TCardCollection, TCardCollectionProps, TCardReference> _collectionClient;

    [ObjectRegistryDependency]
    protected IPackClient<TCardPack, TCardReference> _packClient;

    [ObjectRegistryDependency]
    protected IAnalyticsService _analytics;

    /// <summary>
    /// Filled by the success callbacks below; RefreshCollections replaces its whole contents.
    /// </summary>
    protected Dictionary<string, TCardCollection> _collections = new Dictionary<string, TCardCollection>();

    /// <summary>
    /// Each list holds the packs of one card series. RefreshPacksCoroutine clears it before
    /// requesting pages, and the lists fill as pages arrive.
    /// </summary>
    protected Dictionary<string, List<TCardPack>> _cardPacks = new Dictionary<string, List<TCardPack>>();

    protected override IEnumerator Initialize()
    {
        var refreshOp = RefreshCollections();
        var refreshPackOp = RefreshPacks();
        while (true)
        {
            // The two operations report failure differently: the collection call through HasError,
            // the pack operation through a false Value.
            if (refreshOp.Done && refreshOp.HasError)
            {
                throw new Exception("Unable to initialize collections in inventory service.");
            }

            if (refreshPackOp.Done && !refreshPackOp.Value)
            {
                throw new Exception("Unable to initialize packs in inventory service.");
            }

            // The error checks run first, so a failed operation that is also done throws instead
            // of ending initialization quietly.
            if (refreshOp.Done && refreshPackOp.Done)
            {
                yield break;
            }

            yield return null;
        }
    }

    public void OnApplicationPause(bool isPaused)
    {
        if (!isPaused && IsReady)
        {
            RefreshCollections();
            RefreshPacks();
        }
    }

    /// <summary>
    /// Returns a fresh dictionary on every read, so callers cannot add or remove cache entries,
    /// though the collection objects themselves are shared.
    /// </summary>
    public Dictionary<string, TCardCollection> CardCollections => new Dictionary<string, TCardCollection>(_collections);

    public TCardCollection CardCollectionById(string id)
    {
        // An unknown id gives default rather than throwing.
        return !_collections.ContainsKey(id) ? default : _collections[id];
    }


    public TCardCollection CardCollectionByName(string name)
    {
        // Linear scan over the cache. If several collections share a name, the first one met in
        // dictionary order wins, and no match gives default.
        foreach (var each in _collections)
        {
            var value = each.Value;
            if (value.Name == name)
                return each.Value;
        }

        return default;
    }

    public Dictionary<string, TCardPack[]> CardPacks
    {
        get
        {
            // Each list is copied to an array, so a returned snapshot does not change when a later
            // refresh or OpenPack edits the lists.
            var packs = new Dictionary<string, TCardPack[]>();
            foreach (var cardPack in _cardPacks)
            {
                packs[cardPack.Key] = cardPack.Value.ToArray();
            }

            return packs;
        }
    }

    public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>
        CreateCollection(string name, TCardCollectionProps props)
    {
        // The request is returned at once and the cache only changes in the success callback, so
        // the new collection is not visible until the call completes.
        var request = _collectionClient.CreateCollection(name, props,
            response =>
            {
                var collection = response.Collection;
                _collections[collection.Id] = collection;
                CardCollectionUpdated?.Invoke(collection);
            },
            error =>
            {
                OBDALIA.Utils.Logger.Log("CreateCollection failed: " + error);
            });

        return request;
    }

    public IAsyncAPICall<CollectionsDeletionResponse> DeleteCollection(string id)
    {
        var request = _collectionClient.DeleteCollection(
            id,
            response =>
            {
                OBDALIA.Utils.Logger.Log("DeleteCollection succeeded: " + id);
                // The entry is removed only after the server confirms, and no update event is
                // raised for the deletion.
                _collections.Remove(id);
            },
            error =>
            {
                OBDALIA.Utils.Logger.Log("CreateCollection failed: " + error);
            });

        return request;
    }

    public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>
        UpdateCollection(string id, string[] addedCardInstances, string[] removedCardInstances)
    {
        var request = _collectionClient.UpdateCollection(
            id,
            addedCardInstances, // add
            removedCardInstances, // remove
            response =>
            {
                var collection = response.Collection;
                _collections[collection.Id] = collection;
                CardCollectionUpdated?.Invoke(collection);
            },
            error =>
            {
                OBDALIA.Utils.Logger.Log("CreateCollection failed: " + error);
            });

        return request;
    }

    public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>
        UpdateCollection(string id, string[] addedCards)
    {
        // Each card id is wrapped in an AddCardOperation for the client's operation-based
        // overload. This overload sends no removals.
        var addedCardOps = new List<AddCardOperation>();
        foreach (var cardId in addedCards)
        {
            addedCardOps.Add(new AddCardOperation(cardId));
        }

        var request = _collectionClient.UpdateCollection(id, addedCardOps.ToArray(),
            response =>
            {
                OBDALIA.Utils.Logger.Log("UpdateCollection succeeded: " + response.Collection.Id);
                var collection = response.Collection;
                _collections[collection.Id] = collection;
                CardCollectionUpdated?.Invoke(collection);
            },
            error =>
            {
                OBDALIA.Utils.Logger.Log("CreateCollection failed: " + error);
            }
        );

        return request;
    }

    public IAsyncAPICall<CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference>>
        RefreshCollections()
    {
        var request = _collectionClient.GetCollections(
            response =>
            {
                // Clearing first means collections missing from the response drop out of the
                // cache. Events are raised only after the whole cache is rebuilt, so every handler
                // sees the complete set.
                _collections.Clear();
                foreach (var each in response.Collections)
                {
                    _collections[each.Id] = each;
                }

                if (CardCollectionUpdated != null)
                {
                    foreach (var each in response.Collections)
                    {
                        CardCollectionUpdated(each);
                    }
                }
            },
            error =>
            {
                OBDALIA.Utils.Logger.Log("GetCollections failed: " + error);
            }
        );

        return request;
    }

    public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>
        RefreshCollection(string id)
    {
        var request = _collectionClient.GetCollection(id,
            response =>
            {
                var collection = response.Collection;
                _collections[collection.Id] = collection;
                CardCollectionUpdated?.Invoke(collection);
            },
            error =>
            {
                OBDALIA.Utils.Logger.Log("GetCollection failed: " + error);
            }
        );
        return request;
    }

    public IAsyncOp<bool> RefreshPacks()
    {
        // Runs the coroutine as an async operation whose bool Value Initialize reads to detect
        // failure.
        return this.AsyncOp<bool>(RefreshPacksCoroutine());
    }

    protected IEnumerator RefreshPacksCoroutine()
    {
        // The count comes first because its TotalRecords metadata decides how many pages to
        // request. The loop waits one frame per check.
        var packCountRequest = _packClient.GetPackCount(null, null);
        while (!packCountRequest.Done)
        {
            yield return null;
        }

        var cardPackRequests = new List<IAsyncAPICall<PacksResponse<TCardPack>>>();
        const int packsPerPage = 20;
        var pageFailed = false;

        // at this point of time we already get count
        // so we start pulling detail packs
        var totalPacksCount = packCountRequest.Response.Metadata.TotalRecords;
        // For example, 45 packs give 45 / 20 = 2.25, rounded up to 3 pages. With 0 packs there are
        // no pages, so no requests are made and the wait below ends after one frame.
        var requestPages = (int) Math.Ceiling(totalPacksCount / (float) packsPerPage);
        // From here until all pages finish, the cache holds only the pages that have arrived so
        // far.
        _cardPacks.Clear();
        // Pages count from 1, so the offsets are 0, 20, 40 and so on.
        for (var i = 1; i <= requestPages; i++)
        {
            var start = (i - 1) * packsPerPage;
            var option = new PacksRequestOptions {start = start, limit = packsPerPage};
            // All page requests are sent at once without waiting on each other. Packs are appended
            // in the order responses arrive, so the order within a series can vary between
            // refreshes.
            var cardPackRequest = _packClient.GetPacks(option.start, option.limit,
                response =>
                {
                    var cardPacks = response.Packs;

                    foreach (var cardPack in cardPacks)
                    {
                        var cardId = cardPack.CardSeriesId;
                        if (!_cardPacks.ContainsKey(cardId))
                        {
                            _cardPacks[cardId] = new List<TCardPack>();
                        }

                        var packs = _cardPacks[cardId];
                        packs.Add(cardPack);
                    }
                }, error =>
                {
                    // Set by the closure of any failing page. The result becomes false, while
                    // packs from pages that succeeded stay in the cache.
                    pageFailed = true;
                    OBDALIA.Utils.Logger.Log("GetPacks failed: " + error);
                });

            cardPackRequests.Add(cardPackRequest);
        }

        // wait until all requests finish
        while (true)
        {
            // Yields before counting, so the loop always waits at least one frame even if every
            // request is already done.
            yield return null;

            var doneRequest = 0;
            foreach (var cardPackRequest in cardPackRequests)
            {
                if (cardPackRequest.Done)
                    doneRequest++;
            }

            if (doneRequest == cardPackRequests.Count)
                break;
        }

        // Events are raised from a copy of the dictionary, so a handler that changes _cardPacks
        // does not break the enumeration.
        var updatedCardPacks = new Dictionary<string, List<TCardPack>>();
        foreach (var item in _cardPacks)
        {
            updatedCardPacks[item.Key] = item.Value;
        }

        foreach (var item in updatedCardPacks)
        {
            // One event per series with its current pack count. Series that had packs before the
            // refresh but none now get no event.
            PacksUpdated?.Invoke(item.Key, item.Value.Count);
        }

        // The final yielded value is the operation's success flag.
        yield return !pageFailed;
    }

    public IAsyncAPICall<PackContentsResponse<TCardPack, TCardReference>>
        OpenPack(string packId)
    {
        var request = _packClient.OpenPack(packId,
            response =>
            {
                var cardPack = response.Pack;
                var data = new Dictionary<string, object>
                {
                    {"pack_id", cardPack.Id},
                    {"card_series_id", cardPack.CardSeriesId}
                };
                // The analytics event is sent before the cache is touched.
                _analytics.Track("pack_opened", data, true);

                if (_cardPacks.ContainsKey(cardPack.CardSeriesId))
                {
                    // Removes every cached pack with the opened pack's id. If its series is not
                    // cached, nothing changes and no event is raised.
                    _cardPacks[cardPack.CardSeriesId].RemoveAll(x => x.Id == cardPack.Id);
                    PacksUpdated?.Invoke(cardPack.CardSeriesId, _cardPacks[cardPack.CardSeriesId].Count);
                }
            },
            error =>
            {
                OBDALIA.Utils.Logger.Log("GetPacks failed: " + error);
            }
        );

        return request;
    }
}
