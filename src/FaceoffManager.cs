/*
 * Connects the generic faceoff flow to card controllers, answering its player and play-type
 * queries through StateHandler and GameCourt. Setting up a faceoff moves everything into the
 * Action phase, shows the matchup info and positions and initializes both meters. It then brings
 * in the card hand, keeping it disabled until the meters receive their position values. Each local
 * meter hit is sent to the server as a shot or a block, depending on the local play type. The turn
 * is finalized when attempts run out, or any remaining attempts are played automatically once hits
 * plus misses reach ten. Resolution picks a block, score or miss animation and then broadcasts
 * ScoreUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TC;
using UnityEngine;

using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;

using Animations = ShotFaceoffAnimations;
using Messenger = TC.Messenger;

public class FaceoffManager : FaceoffManager<RPlayerCardInstanceUIController>
{
	protected override bool IsPlayerLocal(RPlayerCardInstanceUIController player)
	{
		return StateHandler.Instance.IsPlayerLocal(player.CardData.Player);
	}

	protected override PlayType GetPlayerPlayType(RPlayerCardInstanceUIController player)
	{
		return StateHandler.Instance.GetPlayTypeForPlayer(player.CardData.Player);
	}

	protected override Transform GetPlayerTransform(RPlayerCardInstanceUIController player)
	{
		return player.View.transform;
	}

	protected override TransformData GetCourtTransformForPlayer(RPlayerCardInstanceUIController player)
	{
		return new TransformData(GameCourt.Instance.GetTransformForPlayerCard(player.CardData));
	}

	public override PlayType ActivePlayType
	{
		get
		{
			return StateHandler.Instance.GetPlayTypeForPlayer(StateHandler.Instance.GetLocalPlayer());
		}
	}

	protected override IEnumerable<RPlayerCardInstanceUIController> GetAllPlayers()
	{
		return StateHandler.Instance.AllCourtPlayers();
	}

	protected override IEnumerable<RPlayerCardInstanceUIController> GetFaceoffPlayers()
	{
		// Select is lazy, so every enumeration repeats the lookup of each faceoff player's Id.
		return
			StateHandler.Instance.State.GetPlayersForCurrentFaceoff().Select(
				x => StateHandler.Instance.GetPlayerCardInstanceById(x.Id)
			);
	}

	protected override IEnumerator FaceoffStageBeginCo()
	{
		yield return SetupFaceoffPhase(FaceoffConfig.FaceoffPhase.Prep);
	}

	protected override IEnumerator SetupCurrentFaceoffCo()
	{
		// Move players, court into action position
		yield return SetupFaceoffPhase(FaceoffConfig.FaceoffPhase.Action);

		// Show player info
		ShowFaceoffPlayerInfo();

		// Move HUD bar into place
		var td = new TransformData(GameUI.Instance.LocalMeter.transform);
		// Keeps the meter's local x and z, sets y to -195 and converts the result through the
		// GameUI transform into world space. The meter is then scaled to 0.7 and tweened there
		// over 0.5s.
		td.WorldPosition = GameUI.Instance.transform.TransformPoint(GameUI.Instance.LocalMeter.transform.localPosition.SetY(-195f));
		td.LocalScale = Vector3.one * 0.7f;
		GameUI.Instance.LocalMeter.transform.TweenToTransform(td, 0.5f);

		// Initialize and show the meters we're using for taking our shot attempts
		GameUI.Instance.LocalMeter.Init(StateHandler.Instance.GetPlayTypeForLocalPlayer());
		GameUI.Instance.LocalMeter.SetHitDelegate(OnMeterHit);
		GameUI.Instance.LocalMeter.Show();

		GameUI.Instance.RemoteMeter.Init(StateHandler.Instance.GetPlayTypeForRemotePlayer());
		GameUI.Instance.RemoteMeter.Show();

		// Initialize local and remote meters wiht the player's base
		this.UpdateMeters(MultiHitMeter.MeterValueComponent.Base);

		// Move the player's card hand into the view and rebind the cards
		GameUI.Instance.CardHand.SetEnabled(false);
		yield return GameUI.Instance.CardHand.Show();
		yield return GameUI.Instance.CardHand.Rebind();

		yield return new WaitForSeconds(0.5f);
		// The hand stays disabled from before it slides in until after this second update, which
		// adds the Position component to Base.
		this.UpdateMeters(MultiHitMeter.MeterValueComponent.Base | MultiHitMeter.MeterValueComponent.Position);
		GameUI.Instance.CardHand.SetEnabled(true);
	}

	/// <summary>
	/// attemptsLeft is the meter's count of remaining attempts after this hit. Zero or less ends
	/// the turn right away.
	/// </summary>
	private void OnMeterHit(MeterHit hit, int attemptsLeft)
	{
		var type = StateHandler.Instance.GetPlayTypeForLocalPlayer();

		// Notify the server of our shot or block
		if (type == PlayType.Shot)
		{
			UserGameController.Local.ShotAttempt(hit);
		}
		else
		{
			UserGameController.Local.BlockAttempt(hit);
		}

		// If we have no attempts left, finalize the move
		if (attemptsLeft <= 0)
		{
			UserGameController.Local.FinalizeTurn();
		}
		// If we're over a legal amount of hits and misses, do the last X automatically
		else if (GameUI.Instance.LocalMeter.Hits + GameUI.Instance.LocalMeter.Misses >= 10)
		{
			// Stopping the meter and clearing its delegate keeps further manual hits from reaching
			// here. For example, with 6 hits, 4 misses and 3 attempts left, those 3 go to
			// HandleAutoShots.
			GameUI.Instance.LocalMeter.IsRunning = false;
			GameUI.Instance.LocalMeter.SetHitDelegate(null);
			StartCoroutine(this.HandleAutoShots(attemptsLeft));
		}
	}

	/// <summary>
	/// Widens the hit zone to full size and centers the arrow, then waits one second. Each
	/// remaining attempt is then shown and reported as a hit, half a second apart; with shots = 3
	/// the overage counter shows 2, 1, then 0. The turn is finalized at the end.
	/// </summary>
	private IEnumerator HandleAutoShots(int shots)
	{
		GameUI.Instance.LocalMeter.SetHitSize(1f, 0);
		GameUI.Instance.LocalMeter.CenterArrow();

		yield return new WaitForSeconds(1f);

		var localType = StateHandler.Instance.GetPlayTypeForLocalPlayer();

		for (var i = shots - 1; i >= 0; i--)
		{
			GameUI.Instance.LocalMeter.Overage.UpdateCount(i);
			GameUI.Instance.LocalMeter.HitMeter(MeterHit.Hit);

			if (localType == PlayType.Shot)
			{
				UserGameController.Local.ShotAttempt(MeterHit.Hit);
			}
			else
			{
				UserGameController.Local.BlockAttempt(MeterHit.Hit);
			}

			yield return new WaitForSeconds(0.5f);
		}

		GameUI.Instance.LocalMeter.Overage.Hide();
		UserGameController.Local.FinalizeTurn();
	}

	protected void ShowFaceoffPlayerInfo()
	{
		GameUI.Instance.PositionPlayerInfo();

		// iterate over faceoff players
		var faceoffPlayers = GetFaceoffPlayers();

		// The matchup selector fills the offense panel and every other player fills the defense
		// panel.
		foreach (var p in faceoffPlayers)
		{
			// if isMatchupOwner, use offensive stat info
			//   else, use defensive stat info
			if (StateHandler.Instance.IsPlayerMatchupSelector(p.CardData.Player))
			{
				GameUI.Instance.OffensePlayerInfo.Load(p.CardData);
				GameUI.Instance.OffensePlayerInfo.Show();
			}
			else
			{
				GameUI.Instance.DefensePlayerInfo.Load(p.CardData);
				GameUI.Instance.DefensePlayerInfo.Show();
			}
		}
	}

	/// <summary>
	/// A block takes precedence over a positive Score. Only the remote-shooter branch waits for its
	/// animation before ScoreUpdated is broadcast.
	/// </summary>
	protected override IEnumerator ShowShotResolutionCo(ShotResolved data)
	{
		bool isLocalShooter = StateHandler.Instance.GetPlayTypeForLocalPlayer() == PlayType.Shot;

		// Select final animation(s) and play
		if (isLocalShooter)
		{
			var rig = ObjMgr.Instance.Instantiate(ShotRigPrefab, null, ActiveConfig.Goal.position);
			var delta = Mathf.DeltaAngle(0, GameUI.Instance.LocalMeter.LastHitRotation);
			// Turns the rig by three quarters of the meter's signed angle. For example,
			// LastHitRotation 340 gives DeltaAngle -20 and a yaw of 15.
			rig.transform.localEulerAngles = Vector3.up * -delta * 0.75f;

			if (data.PlayBlocked)
			{
				rig.ShootBlocked();
				this.ShotDiamondRig.ShootBlocked();
			}
			else if (data.Score > 0)
			{
				rig.ShootAndScore();
				this.ShotDiamondRig.ShootAndScore();
			}
			else
			{
				rig.ShootAndMiss();
				this.ShotDiamondRig.ShootAndMiss();
			}
		}
		else
		{
			if (data.PlayBlocked)
			{
				yield return Animations.ShootBlocked();
			}
			else if (data.Score > 0)
			{
				yield return Animations.ShootAndScore();
			}
			else
			{
				yield return Animations.ShootAndMiss();
			}
		}

		Messenger.Broadcast("ScoreUpdated");
	}
}
