/*
 * When a player's stats change, rebinds that card's view and returns null, so the event flow does
 * not wait.
 */
using OBDALIA.NBAEngine.Events;
using UnityEngine;
using TC.CCGEngine.Runtime;
using OBDALIA.NBAEngine.Models;

public class PlayerStatsUpdatedHandler : EngineEventHandler<PlayerStatsUpdated>
{
    protected override YieldInstruction HandleData(PlayerStatsUpdated data)
    {
        //Plays the animation:
        var playerViewController = StateHandler.Instance.GetPlayerCardInstanceById(data.RPlayerCardInstanceId);
        playerViewController.Rebind();

        //If during player selection:
        var strategySelection = UnityEngine.Object.FindObjectOfType<StrategySelectionView>();
        // If a strategy selection view is open, it refreshes the same player as well.
        if (strategySelection != null)
        {
            strategySelection.RebindPlayer(playerViewController);
        }

        return null;
    }
}
