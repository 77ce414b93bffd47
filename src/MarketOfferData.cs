/// <summary>
/// Empty data type, used as the type argument for offers and service.
/// </summary>
public class MarketOfferData
{
}
