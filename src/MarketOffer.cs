/// <summary>
/// Binds the generic base market offer to MarketOfferData, adding no members.
/// </summary>
public class MarketOffer : OBDALIA.Renrevel.Market.BaseMarketOffer<MarketOfferData>
{
}
