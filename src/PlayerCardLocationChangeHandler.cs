/*
 * Animates a player card when it changes location, choosing a path by game phase. During
 * ShotMatching the card joins the faceoff manager's five-player entrance batch. If the tutorial is
 * incomplete and the local player is on offense, nothing happens. Otherwise a card moving onto or
 * off the court plays a sneaker sound. A card entering play during InProgress snaps to its Action
 * pose and the Action phase is restaged. A card leaving play during ShotSelection while a strategy
 * view exists snaps and is handed to that view. Any other card tweens to its court spot.
 */
using OBDALIA.NBAEngine.Events;
using UnityEngine;
using TC.CCGEngine.Runtime;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using System;
using TC;

public class PlayerCardLocationChangeHandler : EngineEventHandler<PlayerCardLocationChanged>
{
    protected override YieldInstruction HandleData(PlayerCardLocationChanged data)
    {
        //Plays the animation:
        if (StateHandler.Instance.State.Phase == GamePhase.ShotMatching)
        {
            // Returns null until a fifth player completes the batch.
            return FaceoffManagerBase.GetTypedInstance<RPlayerCardInstanceUIController>().QueuePlayerForEntrance(StateHandler.Instance.GetPlayerCardInstanceById(data.RCardInstanceId));
        }

        var _tutorialTracker = Registry.Find<ITutorialTracker>();
        if (!_tutorialTracker.HasCompletedTutorial() && StateHandler.Instance.GetPlayTypeForLocalPlayer() == PlayType.Offense)
        {
            return null;
        }

        var playerViewController = StateHandler.Instance.GetPlayerCardInstanceById(data.RCardInstanceId);
        //Moved off or onto the court
        if (data.PreviousLocation == CardLocation.InPlay || data.NewLocation == CardLocation.InPlay)
        {
            // The second argument is a random value between 0 and 0.5.
            Registry.Find<AudioManager>().PlayGroup(AudioGroupEnum.SNEAKERS, (.5f * UnityEngine.Random.value));
        }

        if (StateHandler.Instance.State.Phase == GamePhase.InProgress && data.NewLocation == CardLocation.InPlay)
        {
            //Quick cut to the shot resolution animation position then animate into place
            var shotResolutionData = FaceoffManagerBase.GetTypedInstance<RPlayerCardInstanceUIController>().GetTransformDataForPlayerForFaceoffPhase(playerViewController, FaceoffConfig.FaceoffPhase.Action);
            // The card snaps to its Action pose before the whole Action phase is restaged.
            playerViewController.View.transform.SetTransformData(shotResolutionData);
            return FaceoffManagerBase.Instance.SetupFaceoffPhase(FaceoffConfig.FaceoffPhase.Action);
        }

        var transformData = GameCourt.Instance.GetTransformForPlayerCard(playerViewController.CardData);
        var strategySelection = UnityEngine.Object.FindObjectOfType<StrategySelectionView>();

        //If we're in Defense selection and one of the defensive players gets subbed out, do the quick move instead
        if (strategySelection != null && StateHandler.Instance.State.Phase == GamePhase.ShotSelection && data.PreviousLocation == CardLocation.InPlay)
        {
            // The card snaps to its court spot, then the strategy view moves it to its new slot.
            playerViewController.View.transform.SetTransformData(new TransformData(transformData));
            strategySelection.MovePlayer(playerViewController, data.NewSlotIndex);
            return null;
        }
        else
        {
            // A 0.3s tween, returned so the event waits for the card to settle.
            return playerViewController.View.transform.TweenToTransform(transformData, .3f, 0f, DG.Tweening.Ease.InOutSine);
        }

    }
}
