/*
 * Client for the server's pack endpoints: it reads one pack, counts or pages through unopened
 * packs, and opens a pack. Each public method builds a path under "packs", adds query pairs or a
 * request body where needed, and hands them to the inherited _connection. With them it passes the
 * caller's callback, the error callback and a protected virtual hook that is empty here, so
 * subclasses can react to results. The response classes are the shapes replies are read into. The
 * two that derive from PackCountResponse also carry paging metadata.
 */
using System;
using System.Collections.Generic;
using OBDALIA.Renrevel.Account;

namespace OBDALIA.Renrevel.Pack
{
    public class PackCountResponse
    {
        public PackCountResponse()
        {

        }

        /// <summary>
        /// Paging figures for a pack query; GetPackCount asks the server for this part alone
        /// through its metadata_only flag.
        /// </summary>
        public PacksMetadata Metadata { get; protected set; }
    }

    /// <summary>
    /// Reply holding a single pack; Metadata comes from PackCountResponse.
    /// </summary>
    public class PackResponse<TCardPack> : PackCountResponse
        where TCardPack : BaseCardPack
    {
        public PackResponse()
        {

        }

        public TCardPack Pack { get; private set; }
    }

    public class PacksResponse<TCardPack> : PackCountResponse
        where TCardPack : BaseCardPack
    {
        public PacksResponse()
        {

        }

        public TCardPack[] Packs { get; private set; }
    }

    /// <summary>
    /// Reply to OpenPack. Unlike the other pack replies it does not derive from PackCountResponse,
    /// so it carries no paging metadata, and its type parameters have no constraints here.
    /// </summary>
    public class PackContentsResponse<TCardPack, TCardReference> 
    {
        public PackContentsResponse()
        {

        }

        public TCardPack Pack { get; private set; }

        /// <summary>
        /// Card references returned with the opened pack, typed by the client's TCardReference
        /// parameter.
        /// </summary>
        public TCardReference[] CardInstances { get; private set; }
    }
    
    /// <summary>
    /// Offset and Limit have the same names as the query keys GetPacks sends, which lets a caller
    /// compare the page it asked for with the one returned.
    /// </summary>
    public class PacksMetadata
    {
        public PacksMetadata()
        {

        }

        public int Offset { get; protected set; }

        public int Limit { get; protected set; }

        public int NumRecords { get; protected set; }

        public int TotalRecords { get; protected set; }
    }

    public class PackClient<TServerMessage, TCardPack, TCardReference> : BaseClient<TServerMessage>, IPackClient<TCardPack, TCardReference>
        where TServerMessage : class
        where TCardPack : BaseCardPack
        where TCardReference : OBDALIA.Renrevel.Card.BaseCardReference
    {
        public PackClient() 
        {
 
        }

        public IAsyncAPICall<PackResponse<TCardPack>> GetPack(string packId, Action<PackResponse<TCardPack>> callback, Action<APIError> errorCallback)
        {
            // A pack id of "abc" gives the path "packs/abc".
            string action = string.Format("packs/{0}", packId);
            return _connection.GetObject(action, callback, errorCallback, OnGetPackComplete);
        }

        public IAsyncAPICall<PackCountResponse> GetPackCount(Action<PackCountResponse> callback, Action<APIError> errorCallback)
        {
            // Sends metadata_only=true plus the lower-cased UNOPENED status, so the request covers
            // only unopened packs and asks for just the metadata.
            Dictionary<string, string> queryDictionary = new Dictionary<string,string>()
                { { "metadata_only", "true" }, { "status", PackStatus.UNOPENED.ToString().ToLower() }};

            return _connection.GetObject("packs", queryDictionary, callback, errorCallback, OnGetPackCountComplete);
        }

        public IAsyncAPICall<PacksResponse<TCardPack>> GetPacks(int offset, int limit, Action<PacksResponse<TCardPack>> callback, Action<APIError> errorCallback) 
        {
            // Offset 20 and limit 10 send status=unopened, offset=20 and limit=10; the values are
            // passed as given, with no range check here.
            Dictionary<string, string> queryDictionary = new Dictionary<string,string>() { 
                { "status", PackStatus.UNOPENED.ToString().ToLower() }, 
                { "offset", offset.ToString() }, 
                { "limit", limit.ToString() }};
            
            return _connection.GetObject("packs", queryDictionary, callback, errorCallback, OnGetPacksComplete);
        }
        
        public IAsyncAPICall<PackContentsResponse<TCardPack, TCardReference>> OpenPack(string packId, Action<PackContentsResponse<TCardPack, TCardReference>> callback, Action<APIError> errorCallback)
        {
            // The PATCH body is a one-element array holding {"op": "open"}, the same
            // list-of-operations shape MessageClient sends for "accept".
            Dictionary<string, object>[] actionData = new Dictionary<string, object>[1] { new Dictionary<string, object>() {{"op", "open"}}};
            string action = string.Format("packs/{0}", packId);

            return _connection.UploadObject(action, "PATCH", actionData, callback, errorCallback, OnPackOpenComplete);
        }

        /// <summary>
        /// Completion hooks handed to _connection with each request; they do nothing here and exist
        /// for subclasses to override.
        /// </summary>
        protected virtual void OnGetPackComplete(PackResponse<TCardPack> response){}
        protected virtual void OnGetPacksComplete(PacksResponse<TCardPack> response){}
        protected virtual void OnGetPackCountComplete(PackCountResponse response){}
        protected virtual void OnPackOpenComplete(PackContentsResponse<TCardPack, TCardReference> response){}
    }
   
}
