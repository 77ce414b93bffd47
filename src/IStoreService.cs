/*
 * Defines a generic store contract for buying products and for looking up products, in-app
 * purchase info and localized prices. A concrete store bound to Product, MiscProductData and
 * CardPack adds starter pack purchases.
 */
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using OBDALIA.Contests;

public enum PurchaseStatus { FAILED, CANCELLED, SUCCESSFUL }

/// <summary>
/// Extend this for stronger API constraints.
/// </summary>
public interface IStoreService : IObjectRegistryClient, IService, IStoreService<Product, MiscProductData, CardPack>
{
    IAsyncOp<Purchase<CardPack>> PurchaseStarterPlayerPack(string teamId);
    IAsyncOp<Purchase<CardPack>> PurchaseStarterActionPack();
    IAsyncOp<Purchase<CardPack>> PurchaseStarterCurrencyPack();
}

public interface IStoreService<TProduct, TProductData, TCardPack> : IObjectRegistryClient, IService
    where TProduct : BaseProduct<TProductData>
    where TProductData : class
    where TCardPack : OBDALIA.Renrevel.Pack.BaseCardPack
{
    /// <summary>
    /// productData is optional and untyped, so callers may omit it.
    /// </summary>
    IAsyncOp<Purchase<TCardPack>> Purchase(TProduct product, object productData = null);
    TProduct GetProduct(string id);
    IAPInfo GetIAPInfo(string id);
    string GetLocalizedPriceString(TProduct product);
}
