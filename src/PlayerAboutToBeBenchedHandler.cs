/*
 * Plays a purple smoke effect at the player's card view, waits 0.1 seconds, then moves the view to
 * the standby spot GameCourt gives for that card. The coroutine is returned so the caller can wait
 * for the move.
 */
using System.Collections;
using TC;
using OBDALIA.NBAEngine.Events;
using UnityEngine;


public class PlayerAboutToBeBenchedHandler : EngineEventHandler<PlayerAboutToBeBenched>
{
	protected override YieldInstruction HandleData(PlayerAboutToBeBenched data)
	{
		return StateHandler.Instance.StartCoroutine(this.DoBenchEffect(data));
	}


	private IEnumerator DoBenchEffect(PlayerAboutToBeBenched data)
	{
		var go = StateHandler.Instance.GetPlayerCardInstanceById(data.RPlayerCardInstanceId);
		var view = go.View.transform;

		// The smoke has no parent, so it stays where the card stood after the card moves away.
		ObjMgr.Instance.InstantiateFromResources("Prefabs/VFX/FX_PurpleSmoke", null, view.position);
		yield return new WaitForSeconds(0.1f);

		var moveTo = GameCourt.Instance.GetStandbyForPlayerCard(go.CardData);
		view.position = moveTo.position;
	}
}
