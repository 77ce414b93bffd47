using OBDALIA.NBAEngine.Models;

/// <summary>
/// Interface for binding object scope UI controllers.
/// </summary>
public interface IBindableCardUIController<TCardData, TCardView, TViewData> : ICardUIController 
    where TCardData : TViewData
    where TCardView : CardView<TViewData>
    where TViewData : ICardData
{
    TCardData CardData { get; }
    TCardView View { get; }
    /// <summary>
    /// TCardData must derive from TViewData, so the bound data can go straight to a view of type
    /// TCardView.
    /// </summary>
    void Bind(TCardData cardData, CardViewType type);
}
