using UnityEngine;
using OBDALIA.NBAEngine.Models;

/// <summary>
/// Interface for simple view card management.
/// </summary>
public interface ICardView
{
    /// <summary>
    /// The lowercase name matches Component.transform, so a MonoBehaviour view fulfils it as is.
    /// </summary>
    Transform transform { get; }
    string MediaPath { get; }
    /// <summary>
    /// This is settable, so one view can switch between the CardViewType layouts.
    /// </summary>
    CardViewType ViewType { get; set; }

    Material GetImageMaterial();
}

/// <summary>
/// Generic interface for card views.
/// </summary>
/// <typeparam name="TCardData">The type of card to store as data.</typeparam>
public interface ICardView<TCardData> : ICardView where TCardData : ICardData
{
    TCardData CardData { get; }
}
