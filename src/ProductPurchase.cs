/// <summary>
/// Outcome of one purchase: its status, product id, receipt and error text.
/// </summary>
public class ProductPurchase
{
    public PurchaseStatus Result;
    public string ProductId;
    public string Receipt;
    public string Error;
}
