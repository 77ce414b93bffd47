/*
 * Defines an inventory service for card collections and card packs, generic over the pack,
 * collection, collection properties and card reference types. Collections are exposed as a
 * string-keyed dictionary and can be looked up by id or name. Refresh, create, update and delete
 * each return an asynchronous API call. Packs are grouped per key and opened asynchronously, and
 * subscribers hear of changes through the collection and pack events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using GP = OBDALIA.Renrevel;
using GPC = OBDALIA.Renrevel.Collection;
using GPI = OBDALIA.Renrevel.Item;
using GPP = OBDALIA.Renrevel.Player;
using GPPack = OBDALIA.Renrevel.Pack;

public interface IInventoryService<TCardPack, TCardCollection, TCardCollectionProps, TCardReference> : IObjectRegistryClient, IService
    where TCardPack : GPPack.BaseCardPack
    where TCardCollection : GPC.BaseCardCollection<TCardCollectionProps, TCardReference>
    where TCardReference : GP.Card.BaseCardReference
{
    event Action<TCardCollection> CardCollectionUpdated;
    event Action<string, int> PacksUpdated;

    Dictionary<string, TCardCollection> CardCollections { get; }

    TCardCollection CardCollectionById(string id);
    TCardCollection CardCollectionByName(string name);

    GP.IAsyncAPICall<GPC.CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference>> RefreshCollections();
    GP.IAsyncAPICall<GPC.CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> RefreshCollection(string id);

    GP.IAsyncAPICall<GPC.CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> CreateCollection(string name, TCardCollectionProps props);
    /// <summary>
    /// This overload takes both added and removed card instance ids, while the one below takes only
    /// added cards.
    /// </summary>
    GP.IAsyncAPICall<GPC.CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> UpdateCollection(string id, string[] addedCardInstances, string[] removedCardInstances);
    GP.IAsyncAPICall<GPC.CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> UpdateCollection(string id, string[] addedCards);
    GP.IAsyncAPICall<GPC.CollectionsDeletionResponse> DeleteCollection(string id);

    Dictionary<string, TCardPack[]> CardPacks { get; }
    IAsyncOp<bool> RefreshPacks();
    GP.IAsyncAPICall<GPPack.PackContentsResponse<TCardPack, TCardReference>> OpenPack(string packId);
}
