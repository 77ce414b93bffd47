using OBDALIA.NBAEngine.Models;

/// <summary> Interface for the deck cards configuration objects.</summary>
public interface ICardPageSlot
{
    /// <summary> Initializes the slot with the given config </summary>
    /// <param name="config"> The config for the page the slot is on </param>
    void Init(DeckPageSlotConfig config);

    /// <summary> returns the transform for the page slots view </summary>
    /// 
    /// <returns> the page slots view's transform </returns>
    UnityEngine.Transform ViewTransform();

    /// <summary> updates the cards amount in the slot </summary>
    void UpdateCardCount();

    /// <summary> sets the clicks on the config object to be enabled or disabled </summary>
    /// 
    /// <param name="value"> should the clicks be enabled or disabled </param>
    void BlockClicks(bool value);

    /// <summary>
    /// Sets the cardCount regardless of the current config
    /// </summary>
    /// <param name="cardCount">The new card count</param>
    void SetCardCount(int cardCount);

    /// <summary>
    /// Gets the card count regardless of the current config
    /// </summary>
    /// <returns></returns>
    int GetCardCount();

    /// <summary>
    /// Returns the cards slot config
    /// </summary>
    /// <returns></returns>
    DeckPageSlotConfig GetConfig();

    /// <summary>
    /// Show the slot new UI sign
    /// </summary>
    /// <param name="value"></param>
    void ShowNewUI(bool value);
}
