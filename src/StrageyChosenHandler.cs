/*
 * When a strategy is chosen and the local player is not on defense, plays the matching selection
 * on the strategy view. The coroutine runs on StateHandler, waits 1s, calls man-to-man or zone for
 * a matching id, then waits 0.5s. Defense returns null at once. An unknown id only waits. Without
 * a view, nothing happens.
 */
using OBDALIA.NBAEngine.Events;
using UnityEngine;
using TC.CCGEngine.Runtime;
using OBDALIA.NBAEngine.Models;
using System.Collections;

public class StrageyChosenHandler : EngineEventHandler<StrategyChosen>
{
    protected override YieldInstruction HandleData(StrategyChosen data)
    {
        if (StateHandler.Instance.GetPlayTypeForLocalPlayer() == PlayType.Defense)
        {
            return null;
        }

        return StateHandler.Instance.StartCoroutine(HandleDataCo(data));
    }

    IEnumerator HandleDataCo(StrategyChosen data)
    {
        //Plays the animation:
        var view = UnityEngine.Object.FindObjectOfType<StrategySelectionView>();
        if (view != null)
        {
            yield return new WaitForSeconds(1f);

            const string manToManStrategyId = "l8439e63-2754-54cb-70fg-5ff83fh4f1gb";
            const string zoneStrategyId = "k9579d74-1643-46ba-69ef-4ee82eg3e0fa";

            if (data.StrategyId == manToManStrategyId)
            {
                view.OnManToMan();
            }
            else if (data.StrategyId == zoneStrategyId)
            {
                view.OnZone();
            }

            yield return new WaitForSeconds(.5f);
        }
    }
}
