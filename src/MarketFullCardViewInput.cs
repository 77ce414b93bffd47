/// <summary>
/// Market card view input: card instance id and card-only flag.
/// </summary>
public class MarketFullCardViewInput : BaseFullCardViewInput
{
	public string CardInstanceId;
	public bool HideMarketControls;
}
