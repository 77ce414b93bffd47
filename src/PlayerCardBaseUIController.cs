/// <summary>
/// Player card controller whose view prefab path is built from the view type name; for example,
/// CardViewType.Diamond gives "Prefabs/Card/PlayerCardDiamondView".
/// </summary>
public class PlayerCardBaseUIController<TCardData> : CardUIController<TCardData, PlayerCardView, OBDALIA.NBAEngine.Models.IPlayerCardData>
	where TCardData : OBDALIA.NBAEngine.Models.IPlayerCardData
{
	protected override string GetPrefabPath (CardViewType type)
	{
		return string.Format("Prefabs/Card/PlayerCard{0}View", type);
	}
}
