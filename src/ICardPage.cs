using System;
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using Object = UnityEngine.Object;

/// <summary>
/// The interface for a Card Page in the deckbuilder
/// </summary>
public interface ICardPage
{
    /// <summary>
    /// Initializes the page with the given config
    /// </summary>
    /// <param name="config">The slot containing deck information</param>
    void Init(BaseCardPageConfig config);

    /// <summary>
    /// Make all the cards on this dynamic page viewable
    /// </summary>
    void ShowAllCards();

    /// <summary>
    /// Makes all the cards on this dynamic page non-viewable but keeps slots displayed
    /// </summary>
    void HideAllCards();

    /// <summary>
    /// Refreshes the amount of cards on the pages slot
    /// </summary>
    void RefreshSlots();

    /// <summary>
    /// Disables clicking on the page
    /// </summary>
    /// <param name="value">True when the clicks are disabled</param>
    void BlockClicks(bool value);

    /// <summary> 
    /// Returns the transform of the pages view
    /// </summary>
    /// 
    /// <returns> the transform of the page's view </returns>
    UnityEngine.Transform ViewTransform();

    /// <summary>
    /// Sets the cards shown on the dynamic page
    /// </summary>
    /// <param name="cards">The cards to be shown on the dynamic page</param>
    void SetCards(List<ICardData> cards);

    /// <summary> returns array of the Dynamic pages slots </summary>
    /// <returns> array of slots </returns>
    ICardPageSlot[] GetSlots();
}
