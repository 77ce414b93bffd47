/*
 * Starts a game with a processor and player, plays action cards, and finalizes turns with a bool
 * result.
 */
using UnityEngine;
using OBDALIA.NBAEngine.Runtime;

/// <summary>
/// Interface for the GameController.
/// </summary>
public interface IGameController<TGameProcessor> where TGameProcessor : GameProcessor
{
    void BeginGame(TGameProcessor processor, RGamePlayer player);
    void PlayCard(RActionCardInstance actionCard);
    bool FinalizeTurn();

    GameObject gameObject { get; }
}
