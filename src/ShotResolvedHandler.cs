/*
 * Turns a shot result into local tracking, then waits on the faceoff manager's resolution
 * animation. On offense the local meter's counter resolves its next shot before the outcome is
 * tracked; on defense only the defensive outcome is tracked. A None outcome is never tracked.
 */
using OBDALIA.NBAEngine.Events;
using UnityEngine;
using TC.CCGEngine.Runtime;
using OBDALIA.NBAEngine.Models;

public class ShotResolvedHandler : EngineEventHandler<ShotResolved>
{
    protected override YieldInstruction HandleData(ShotResolved data)
    {
        //Plays the animation:
        var outcome = ShotCounter.DetermineOutcome(data);

        if (StateHandler.Instance.GetPlayTypeForLocalPlayer() == PlayType.Offense)
        {
            GameUI.Instance.LocalMeter.ShotCounter.ResolveNextShot(data);

            if (outcome != ShotCounterItem.Outcome.None)
            {
                UserGameController.Local.TrackOffensiveOutcome(outcome);
            }
        }
        else
        {
            if (outcome != ShotCounterItem.Outcome.None)
            {
                UserGameController.Local.TrackDefensiveOutcome(outcome);
            }
        }

        return FaceoffManagerBase.Instance.ShowShotResolution(data);
    }
}
