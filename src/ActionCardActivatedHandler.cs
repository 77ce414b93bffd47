/*
 * Plays out an activated action card on the client. HandleData runs HandleDataCo on the
 * StateHandler instance and returns it, so the dispatcher can wait for it to finish. The coroutine
 * first shows a toast when the card belongs to a non-local player. It then spawns the card's
 * visual effect on the targeted player and hands each ability effect to the object that shows it.
 * Finally it refreshes the owner's hand, the faceoff meters and the shot clock.
 */
using System.Collections;
using System.Linq;
using TC;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Events.Abilities;
using OBDALIA.NBAEngine.Runtime;
using UnityEngine;


public class ActionCardActivatedHandler : EngineEventHandler<ActionCardActivated>
{
	protected override YieldInstruction HandleData(ActionCardActivated data)
	{
		return StateHandler.Instance.StartCoroutine(this.HandleDataCo(data));
	}


	private IEnumerator HandleDataCo(ActionCardActivated data)
	{
		var actionCard = StateHandler.Instance.State.GetRActionCardInstanceById(data.RCardInstanceId);

		// toast time
		if (!StateHandler.Instance.IsPlayerLocal(actionCard.Player))
		{
			ActionCardToast.Show(actionCard);
		}

		// Only the first player-targeted effect decides where the card's visual effect appears,
		// and a card with no Effect name spawns nothing.
		var playerAbilityEffect = data.AbilityEffects.OfType<PlayerTargetedAbilityEffect>().FirstOrDefault();
		if (playerAbilityEffect != null && !string.IsNullOrEmpty(actionCard.Effect))
		{
			// assumption: there's an RPlayerCardInstance sitting somewhere waiting for us
			var playerCard = StateHandler.Instance.GetPlayerCardInstanceById(playerAbilityEffect.TargetRPlayerCardInstanceId);

			// If the targeted card's player is in the current faceoff, the effect goes on that
			// faceoff card's view; otherwise it stays on the targeted card's own view.
			var faceoffPlayer = StateHandler.Instance.State.GetPlayersForCurrentFaceoff().FirstOrDefault(x => x.Player == playerCard.CardData.Player);
			var target = playerCard.View.transform;
			if (faceoffPlayer != null)
			{
				var realTarget = StateHandler.Instance.GetPlayerCardInstanceById(faceoffPlayer.Id);
				target = realTarget.View.transform;
			}
			
			// CreateEffect returns a positive wait only for effect names containing "Lightning"
			// (0.25 s), so only those delay the effect loop below.
			float wait = this.CreateEffect(actionCard.Effect, target);
			if (wait > 0f)
			{
				yield return new WaitForSeconds(wait);
			}
		}

		// Each effect type goes to its own consumer: player effects to the card view, shot clock
		// changes to the UI clock, and score effects to a "ScoreUpdated" broadcast. Types not
		// matched are passed over.
		foreach (var effect in data.AbilityEffects)
		{
			if (effect is PlayerTargetedAbilityEffect)
			{
				var ptae = effect as PlayerTargetedAbilityEffect;
				var playerCard = StateHandler.Instance.GetPlayerCardInstanceById(ptae.TargetRPlayerCardInstanceId);
				playerCard.AddEffect(effect);
			}
			else if (effect is ShotclockAdjusted)
			{
				var sca = effect as ShotclockAdjusted;
				GameUI.Instance.ShotClock.AddSeconds(sca.SecondsDelta);
			}
			else if (effect is ScoreEffect)
			{
				// this is to refresh the score when an action card modifies it
				Messenger.Broadcast("ScoreUpdated");
			}
			else if (effect is NoEffect)
			{
				// do nothing
			}
		}

		Messenger.Broadcast("PlayerHandUpdated", actionCard.Player);
		FaceoffManagerBase.Instance.UpdateMeters(MultiHitMeter.MeterValueComponent.All);
		GameUI.Instance.ShotClock.Reset(0f);

		yield return null;
	}


	private float CreateEffect(string effect, Transform target)
	{
		if (string.IsNullOrEmpty(effect))
		{
			return 0f;
		}

		// The prefab path is built from the effect name under Resources, for example
		// Prefabs/VFX/<effect>, and the object is parented to the target at the target's position.
		var go = ObjMgr.Instance.InstantiateFromResources(string.Format("Prefabs/VFX/{0}", effect), target, target.position);
		return effect.Contains("Lightning") ? 0.25f : 0f;
	}
}
