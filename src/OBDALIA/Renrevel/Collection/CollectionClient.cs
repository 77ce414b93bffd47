/*
 * Wraps the collections REST resource. Each public method builds a path under "collections" and,
 * if needed, a payload, then hands it with the caller's callbacks to the inherited _connection and
 * returns the IAsyncAPICall it gives back. Reads go through GetObject. Create is a POST and rename
 * and card changes are PATCH requests, both through UploadObject. Delete uses DeleteObject. Every
 * call also passes one protected virtual hook that receives the typed response. The hooks are
 * empty here so subclasses can override them. No state is kept between calls, so the methods can
 * be called in any order.
 */
using System;
using System.Collections.Generic;

using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Card;

namespace OBDALIA.Renrevel.Collection
{
	/// <summary>
	/// TCardCollection must derive from BaseCardCollection over the same props and reference types,
	/// so every response type this class names agrees on them.
	/// </summary>
	public class CollectionClient<TServerMessage, TCardCollection, TCardCollectionProps, TCardReference> : BaseClient<TServerMessage>, ICollectionClient<TCardCollection, TCardCollectionProps, TCardReference>
		where TServerMessage : class
		where TCardCollection : BaseCardCollection<TCardCollectionProps, TCardReference>
		where TCardReference : BaseCardReference {
		public CollectionClient() { }

		public IAsyncAPICall<CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference>> GetCollections(Action<CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback) {
			return _connection.GetObject<CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference>>("collections", callback, errorCallback, OnGetCollectionsComplete);
		}

		public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> GetCollection(string id, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback) {
			// The id is placed into the path as given, so "abc" gives "collections/abc". This
			// single-collection path serves get, rename, update and delete, which are told apart
			// only by HTTP method.
			string action = string.Format("collections/{0}", id);
			return _connection.GetObject<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>(action, callback, errorCallback, OnGetCollectionComplete);
		}

		public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> CreateCollection(string name, TCardCollectionProps props, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback) {
			// The body nests name and props under a "collection" key, giving {"collection":
			// {"name": ..., "props": ...}}. props is put in as the typed object, so its JSON form
			// depends on the connection's serializer.
			var payload = new Dictionary<string, object> {
				{"collection", new Dictionary<string, object> {
					{"name", name},
					{"props", props}
				}}
			};
			return _connection.UploadObject<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>("collections", "POST", payload, callback, errorCallback, OnCreateCollectionComplete);
		}

		public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> RenameCollection(string id, string name, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback) {
			string action = string.Format("collections/{0}", id);
			// The PATCH body is always a list of operations, even for a rename, so a one-element
			// array wraps the single RenameCollectionOperation. The card update overloads send
			// their operation arrays to the same path the same way.
			var renameOperation = new [] { new RenameCollectionOperation(name) };
			return _connection.UploadObject<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>(action, "PATCH", renameOperation, callback, errorCallback, OnRenameCollectionComplete);
		}

		public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> UpdateCollection(string id, CollectionCardInstanceOperation[] ops, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback) {
			string action = string.Format("collections/{0}", id);
			return _connection.UploadObject<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>(action, "PATCH", ops, callback, errorCallback, OnUpdateCollectionComplete);
		}

		public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> UpdateCollection(string id, string[] addedCards, string[] removedCards, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback) {
			// Expands the id lists into operations, all adds first and then all removes, each in
			// input order. Added ["a","b"] and removed ["c"] give [Add a, Add b, Remove c]. Both
			// arrays must be non-null because foreach over null throws; an empty array contributes
			// nothing.
			var ops = new List<CollectionCardInstanceOperation>();
			foreach (var cardId in addedCards) {
				ops.Add(new AddCardInstanceOperation(cardId));
			}
			foreach (var cardId in removedCards) {
				ops.Add(new RemoveCardInstanceOperation(cardId));
			}
			// Delegates to the operation-array overload, so the request path and the
			// OnUpdateCollectionComplete hook are shared.
			return UpdateCollection(id, ops.ToArray(), callback, errorCallback);
		}

		/// <summary>
		/// Uses the same PATCH path and hook as the other overloads, but the body is an array of
		/// AddCardOperation.
		/// </summary>
		public IAsyncAPICall<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> UpdateCollection(string id, AddCardOperation[] ops, Action<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>> callback, Action<APIError> errorCallback) {
			string action = string.Format("collections/{0}", id);
			return _connection.UploadObject<CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>>(action, "PATCH", ops, callback, errorCallback, OnUpdateCollectionComplete);
		}

		public IAsyncAPICall<CollectionsDeletionResponse> DeleteCollection(string id, Action<CollectionsDeletionResponse> callback, Action<APIError> errorCallback) {
			string action = string.Format("collections/{0}", id);
			// Deletion replies with a CollectionsDeletionResponse rather than a collection, so it
			// has its own hook type.
			return _connection.DeleteObject<CollectionsDeletionResponse>(action, callback, errorCallback, OnDeletionComplete);
		}

		/// <summary>
		/// The hooks do nothing by default. An override receives the response of its matching
		/// request, and all three UpdateCollection overloads feed OnUpdateCollectionComplete.
		/// </summary>
		protected virtual void OnGetCollectionsComplete(CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference> response) { }

		protected virtual void OnGetCollectionComplete(CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference> response) { }

		protected virtual void OnCreateCollectionComplete(CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference> response) { }

		protected virtual void OnRenameCollectionComplete(CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference> response) { }

		protected virtual void OnUpdateCollectionComplete(CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference> response) { }

		protected virtual void OnDeletionComplete(CollectionsDeletionResponse response) { }
	}
}
