/*
 * Pack API client. It fetches one pack by id, counts packs, lists them in pages by offset and
 * limit, and opens a pack. Opening answers with contents typed by both the pack and the card
 * reference types.
 */
using System;
using OBDALIA.Renrevel.Card;
using OBDALIA.Renrevel.Pack;

namespace OBDALIA.Renrevel.Pack
{
    // Interface methods that query the Renrevel Pack API
    public interface IPackClient<TCardPack, TCardReference> where TCardPack : BaseCardPack where TCardReference : BaseCardReference
    {
        IAsyncAPICall<PackResponse<TCardPack>> GetPack(string packId, Action<PackResponse<TCardPack>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<PackCountResponse> GetPackCount(Action<PackCountResponse> callback, Action<APIError> errorCallback);
        IAsyncAPICall<PacksResponse<TCardPack>> GetPacks(int offset, int limit, Action<PacksResponse<TCardPack>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<PackContentsResponse<TCardPack, TCardReference>> OpenPack(string packId, Action<PackContentsResponse<TCardPack, TCardReference>> callback, Action<APIError> errorCallback);
    }
}
