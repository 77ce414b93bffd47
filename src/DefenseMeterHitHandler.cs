using UnityEngine;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;


/// <summary>
/// When the local player is defending, it settles the next item on the local shot counter: a Shoot
/// meter hit counts as Blocked, and any other meter as a Miss.
/// </summary>
public class DefenseMeterHitHandler : EngineEventHandler<DefenseMeterHit> {

	public static int ShotCount;

	protected override YieldInstruction HandleData(DefenseMeterHit data) {
		if (StateHandler.Instance.GetPlayTypeForLocalPlayer() == PlayType.Defense)
		{
			GameUI.Instance.LocalMeter.ShotCounter.ResolveNextShot(data.Meter == MeterHit.Shoot ? ShotCounterItem.Outcome.Blocked : ShotCounterItem.Outcome.Miss);
		}

		return null;
	}
}
