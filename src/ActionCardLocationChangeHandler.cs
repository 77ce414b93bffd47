/*
 * Broadcasts "PlayerHandUpdated" with the card's owner whenever an action card enters or leaves a
 * hand; other moves do nothing, and returning null means no wait.
 */
using UnityEngine;
using TC;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;


public class ActionCardLocationChangeHandler : EngineEventHandler<ActionCardLocationChanged>
{
	protected override YieldInstruction HandleData(ActionCardLocationChanged data)
	{
		if (data.NewLocation == CardLocation.RHand || data.PreviousLocation == CardLocation.RHand)
		{
			var card = StateHandler.Instance.State.GetRActionCardInstanceById(data.RCardInstanceId);
			Messenger.Broadcast("PlayerHandUpdated", card.Player);
		}

		return null;
	}
}
