/*
 * Reacts to each game phase change. It first broadcasts the phase, cancels any drags and stops the
 * shot clock, then runs the steps for that phase. Phases that take time start a coroutine on
 * StateHandler and return it; all others return null. AdvanceFaceoff and Play finalize the local
 * turn once their faceoff steps are done.
 */
using System.Collections;
using TC;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using UnityEngine;


public class PhaseAdvancedHandler : EngineEventHandler<PhaseAdvanced>
{
	protected override YieldInstruction HandleData(PhaseAdvanced record)
	{
		Messenger.Broadcast("GamePhaseUpdated", record.Phase);
		Dragger.Instance.CancelAll();
        GameUI.Instance.ShotClock.StopClock();

		YieldInstruction wait = null;

		switch (record.Phase)
		{
			case GamePhase.Preplay:
				GameUI.Instance.ShowHideFrame(true);
				GameUI.Instance.CardHand.Hide();
				GameUI.Instance.CardHand.ClearHand();
				
				var playType = StateHandler.Instance.GetPlayTypeForLocalPlayer();

				var preplayInput = new StrategySelectionView.Input
				{
					PlayerCardEnumerable = StateHandler.Instance.AllCourtPlayers(),
					Mode = playType,
					DefaultStrategy = DefensiveStrategy.Zone
				};

				var hasSeenFTUE = Registry.Find<ITutorialTracker>().HasSeenStep("first_game", false);

				// Until the "first_game" tutorial step has been seen, defense gets the intro
				// without a countdown, and offense leaves the switch before any dialog is shown.
				if (!hasSeenFTUE)
				{
					if (playType == PlayType.Defense)
					{
						preplayInput.ShowFTUEIntro = true;
						preplayInput.EnableCountdown = false;
					}
					else if (playType == PlayType.Offense)
					{
						// the offense gets no strategy selection during the first game
						break;
					}
				}

				DialogManager.Instance.Display<StrategySelectionView.Input, bool>(DialogManagerViews.STRATEGY_SELECTION_VIEW, preplayInput);
				break;
			
			case GamePhase.AdvanceFaceoff:
				wait = StateHandler.Instance.StartCoroutine(HandlePreFaceoff());
				break;
			
			case GamePhase.Faceoff:
				FaceoffManagerBase.Instance.ActivateFaceoff();
				break;
			
			case GamePhase.ApplyDeffenceEffects:
				wait = StateHandler.Instance.StartCoroutine(WaitForActionCardEffectsThenContinue(PlayType.Defense));
				break;
			
			case GamePhase.ApplyOffenceEffects:
				wait = StateHandler.Instance.StartCoroutine(WaitForActionCardEffectsThenContinue(PlayType.Offense));
				break;

			case GamePhase.Play:
				wait = StateHandler.Instance.StartCoroutine(SendOfFaceoffPlayerThenFinalize());
				break;
		}

		return wait;
	}


	private IEnumerator HandlePreFaceoff()
	{
		var view = UnityEngine.Object.FindObjectOfType<StrategySelectionView>();
		if (view != null)
		{
            // An open strategy view gets one second before it is closed.
            yield return new WaitForSeconds(1);
			view.Close();
		}
		GameUI.Instance.ShowHideFrame(false);

		// The stage is only begun when it is not already prepped, so a prepared stage is not set
		// up twice.
		if (!FaceoffManagerBase.Instance.IsPrepped)
		{
			yield return FaceoffManagerBase.Instance.FaceoffStageBegin();
		}

		yield return FaceoffManagerBase.Instance.SetupCurrentFaceoff();
		UserGameController.Local.FinalizeTurn();
	}


	private IEnumerator SendOfFaceoffPlayerThenFinalize()
	{
		yield return FaceoffManagerBase.Instance.EndCurrentFaceoff();
		UserGameController.Local.FinalizeTurn();
	}


	private IEnumerator WaitForActionCardEffectsThenContinue(PlayType type)
	{
		// wait for all action card activations to end
		var wait = new WaitForSeconds(0.1f);
		// Polls every 0.1 s until no dissolve rig remains, then until no toast remains, so the
		// play only starts after all card animations have finished.
		while (GameObject.FindObjectsOfType<CardDissolveRig>().Length > 0)
		{
			yield return wait;
		}

		// catch it on the way back up
		while (GameObject.FindObjectsOfType<ActionCardToast>().Length > 0)
		{
			yield return wait;
		}

		if (type == PlayType.Offense)
		{
			yield return FaceoffManagerBase.Instance.StartOffensivePlay();
		}
		else
		{
			yield return FaceoffManagerBase.Instance.StartDefensivePlay();
		}
	}
}
