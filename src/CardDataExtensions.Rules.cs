/*
 * Rates a card as rarity divided by cost, so rarity 4 at cost 2 gives 2; a cost of zero or less
 * gives float.MaxValue.
 */
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;

public static partial class CardDataExtensions
{
    public static float GetRating(this RActionCardInstance card)
    {
        return card.Cost > 0 ? (float)card.Rarity / card.Cost : (float.MaxValue);
    }

    public static float GetRating(this ActionCard card)
    {
        return card.Cost > 0 ? (float)card.Rarity / card.Cost : (float.MaxValue);
    }
}
