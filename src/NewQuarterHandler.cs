/*
 * Announces the new quarter, then attaches each player-targeted debuff to its player card,
 * skipping other debuff types. The coroutine runs on StateHandler so the caller can wait for it.
 */
using System.Collections;
using TC;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Events.Abilities;
using UnityEngine;


public class NewQuarterHandler : EngineEventHandler<NewQuarter>
{
	protected override YieldInstruction HandleData(NewQuarter data)
	{
		return StateHandler.Instance.StartCoroutine(HandleDataCo(data));
	}


	private IEnumerator HandleDataCo(NewQuarter data)
	{
		Messenger.Broadcast("NewQuarter");

		// The first quarter has no earlier faceoff stage, so the stage is only ended from quarter
		// 2 onward.
		if (data.Quarter > 1)
		{
			yield return FaceoffManagerBase.Instance.FaceoffStageEnd();
		}

		foreach (var effect in data.DebuffEffects)
		{
			var ptae = effect as PlayerTargetedAbilityEffect;
			if (ptae != null)
			{
				var playerCard = StateHandler.Instance.GetPlayerCardInstanceById(ptae.TargetRPlayerCardInstanceId);
				playerCard.AddEffect(effect);
			}
		}
	}
}
