/*
 * Splits a player card's Name at its last space: "A B C" gives "A B" and "C"; with no space
 * FirstName throws and LastName returns the whole name.
 */
using OBDALIA.NBAEngine.Models;

public static partial class CardDataExtensions
{
    #region IPlayerCardData

    public static string FirstName(this IPlayerCardData cardData)
    {
        int index = cardData.Name.LastIndexOf(' ');
        return cardData.Name.Substring(0, index);
    }

    public static string LastName(this IPlayerCardData cardData)
    {
        int index = cardData.Name.LastIndexOf(' ');
        return cardData.Name.Substring(index + 1);
    }

    #endregion
}
