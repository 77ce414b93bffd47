/*
 * Collection API client, generic over the collection type, its props type and the card reference
 * type it holds. Each call takes success and error callbacks and returns a matching IAsyncAPICall.
 * Single-collection calls answer with CollectionResponse, the listing with CollectionsResponse,
 * and deletion with the non-generic CollectionsDeletionResponse.
 */
using System;
using OBDALIA.Renrevel.Card;

namespace OBDALIA.Renrevel.Collection
{
    // Interface methods that query the Renrevel Collection API
    public interface ICollectionClient<TCardCollection, TCardCollectionProps, TCardReference>
        where TCardCollection : BaseCardCollection<TCardCollectionProps, TCardReference> 
        where TCardReference : BaseCardReference
    {
        IAsyncAPICall<CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference>> GetCollections(Action<CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> GetCollection(string id, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Creation takes a name plus a TCardCollectionProps value, the same props type the
        /// collection is constrained to.
        /// </summary>
        IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> CreateCollection(string name, TCardCollectionProps props, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Renaming addresses the collection by id and sends only the new name.
        /// </summary>
        IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> RenameCollection(string id, string name, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Three UpdateCollection overloads differ in how changes are described: an array of
        /// CollectionCardInstanceOperation, separate arrays of added and removed card ids, or an
        /// array of AddCardOperation.
        /// </summary>
        IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> UpdateCollection(string id, CollectionCardInstanceOperation[] ops, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Takes added and removed card ids as two separate arrays in one call.
        /// </summary>
        IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> UpdateCollection(string id, string[] addedCards, string[] removedCards, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> UpdateCollection(string id, AddCardOperation[] ops, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Deletion answers with a response type that carries none of the collection's generic
        /// parameters.
        /// </summary>
        IAsyncAPICall<CollectionsDeletionResponse> DeleteCollection(string id, Action<CollectionsDeletionResponse> callback, Action<APIError> errorCallback);
    }
}
