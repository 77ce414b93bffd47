/// <summary>
/// Copies a Google Play SKU's id, title, description, price, type and currency code into a product
/// record, with CurrencySymbol always set to an empty string. The setters are protected, so only
/// this class or subclasses assign values.
/// </summary>
public class IAPInfo
{
    public IAPInfo(GoogleSkuInfo info)
    {
        StoreId = info.productId;
        Title = info.title;
        Description = info.description;
        Price = info.price;
        Type = info.type;

        CurrencyCode = info.priceCurrencyCode;
        CurrencySymbol = string.Empty;
    }

    public string StoreId { get; protected set; }
    public string Title { get; protected set; }
    public string Description { get; protected set; }
    public string Price { get; protected set; }
    public string CurrencyCode { get; protected set; }
    public string CurrencySymbol { get; protected set; }
    public string Type { get; protected set; }
}
