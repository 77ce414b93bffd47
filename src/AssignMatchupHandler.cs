using System.Linq;
using UnityEngine;
using TC;
using OBDALIA.NBAEngine.Events;


public class AssignMatchupHandler : EngineEventHandler<AssignMatchup>
{
	protected override YieldInstruction HandleData(AssignMatchup data)
	{
		// fire an event when all our pairings are complete
		if (!StateHandler.Instance.State.MatchupPairings.Contains(-1))
		{
			Messenger.Broadcast("MatchupsComplete");
		}
		return null;
	}
}
