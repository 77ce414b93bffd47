/*
 * Accepts ActionablePlayersChanged without doing anything and returns null, so dispatch goes on at
 * once.
 */
using UnityEngine;
using OBDALIA.NBAEngine.Events;


public class ActionablePlayersChangedHandler : EngineEventHandler<ActionablePlayersChanged> {

	protected override YieldInstruction HandleData(ActionablePlayersChanged data) {
		return null;
	}
}
