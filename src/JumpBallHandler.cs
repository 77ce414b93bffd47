/*
 * Waits for the faceoff manager to show the jump ball result, then finalizes the local turn;
 * returning the coroutine lets the dispatcher wait for both steps.
 */
using System.Collections;
using UnityEngine;
using OBDALIA.NBAEngine.Events;


public class JumpBallHandler : EngineEventHandler<JumpBall>
{
	protected override YieldInstruction HandleData(JumpBall data)
	{
		return StateHandler.Instance.StartCoroutine(this.HandleAndFinalize(data));
	}


	private IEnumerator HandleAndFinalize(JumpBall data)
	{
		yield return FaceoffManagerBase.Instance.ShowJumpBallResult(data);
		UserGameController.Local.FinalizeTurn();
	}
}
