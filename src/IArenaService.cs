using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

/// <summary>
/// Interface for accessing the Arena mode.
/// </summary>
public interface IArenaService : IObjectRegistryClient, IService
{
    /// <summary>
    /// AddCard, UpdateProgress, RetireArena and RewardArena take no session argument, so they act
    /// on the session exposed here.
    /// </summary>
    ArenaSession ActiveArenaSession { get; }
    /// <summary>
    /// Stats use string ids and int values, the same shape as the dictionary passed to
    /// UpdateProgress.
    /// </summary>
    int GetStatValue(string statId);

    /// <summary>
    /// Purchase a new arena session for in-app purchase
    /// 1. Starts In App Purchase Flow before sending the request to the server. This causes the user 
    ///    to be charged even if the server request fails. Don't use this unless you understand the 
    ///    consequenses.
    /// 2. Starts the session
    /// </summary>
    /// <param name="productId">The product ID</param>
    /// <returns>Returns an IAsyncOp containing the result of the operation</returns>
    IAsyncOp<PurchaseStatus> PurchaseArenaSession(string productId);

    /// <summary>
    /// Add a played card to the current arena session using the specified view type
    /// </summary>
    /// <param name="chosenCard">The card that was chosen by the user</param>
    /// <param name="rejectedCards">The random rejected cards</param>
    /// <returns>An IAsyncOp object representing the status of the card add</returns>
    IAsyncOp<bool> AddCard(Card chosenCard, List<Card> rejectedCards = null);

    /// <summary>
    /// Update the user's progress in the current arena run 
    /// </summary>
    /// <returns>An IAsyncOp object representing the status of the progress update</returns>
    IAsyncOp<bool> UpdateProgress(Dictionary<string, int> statValues);

    /// <summary>
    /// Retires the player from the current arena run 
    /// </summary>
    /// <returns>An IAsyncOp object representing the status of the retire</returns>
    IAsyncOp<bool> RetireArena();

    /// <summary>
    /// Retrieves the user's rewards for the current arena run 
    /// </summary>
    /// <returns>An IAsyncOp object representing the status of retrieving the rewards</returns>
    IAsyncOp<ArenaSession.Reward> RewardArena();
}
