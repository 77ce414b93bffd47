/// <summary>
/// Carries one product's game id, store id and consumable flag through a store purchase.
/// ResolvePurchase records the outcome as a new ProductPurchase, replacing any earlier one, with
/// the error defaulting to null.
/// </summary>
public class ProductPurchaseRouter
{
    public ProductPurchaseRouter(string productId, string storeId, bool consumable)
    {
        ProductId = productId;
        Consumable = consumable;
        AppStoreProductId = storeId;
    }

    public string ProductId { get; private set; }
    public bool Consumable { get; private set; }
    public string AppStoreProductId { get; private set; }

    public ProductPurchase Purchase { get; private set; }

    public void ResolvePurchase(PurchaseStatus result, string receipt, string error = null)
    {
        Purchase = new ProductPurchase();
        Purchase.Result = result;
        Purchase.ProductId = ProductId;
        Purchase.Receipt = receipt;
        Purchase.Error = error;
    }
}
