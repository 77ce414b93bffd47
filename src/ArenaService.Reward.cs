/*
 * Turns a finished arena run's goal award into an ArenaSession.Reward for the caller. The
 * coroutine first awaits the award request, then reads currency and packs from the stored reward
 * message. It then accepts that message, refreshes account and packs, and reruns InternalRefresh.
 * It relies on the goal, the rewardable flag and the reward message fields being set before it
 * runs.
 */
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using OBDALIA.Contests;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Utils;
using TC.Data;

public partial class ArenaService<TLocalAccount>
{
  /// <summary>
  /// Claims the arena goal's award and accepts its message, then closes the run by deleting the
  /// arena collection. Yields null when there is nothing to claim.
  /// </summary>
  protected IEnumerator InternalArenaReward()
  {
    ArenaSession.Reward reward = null;
    Goal goal = _activeArenaSessionGoal;
    if (goal != null && _activeArenaSessionCanBeRewarded)
    {
      var rewardOp = _goalService.RequestAward(goal);
      yield return this.WaitFor(rewardOp);

      // The message is read only after the award request has completed.
      var rewardMessage = _activeArenaSessionRewardMessage;
      // A failed award or a missing message skips all bookkeeping and leaves reward null.
      if (rewardOp.Value && rewardMessage != null)
      {
        var awards = rewardMessage.Data.GoalReward.Awards;
        reward = new ArenaSession.Reward { CurrencyAmount = awards.Currencies.Common };
        foreach (PackAward pack in awards.Packs)
        {
          // A pack award with Quantity 3 adds its pack type three times, so Packs holds one entry
          // per pack.
          for (int i = 0; i < pack.Quantity; i++)
            reward.Packs.Add(DataCache.Find<CardSeries>(pack.CardSeriesId).PackType);
        }
        yield return this.WaitFor(_serverMessageInbox.AcceptMessage(rewardMessage));
        // All three operations are started while the list is built, then awaited together.
        yield return this.WaitFor(new List<IAsyncOp>
        {
          _accountService.RefreshAccount(),
          _inventoryService.RefreshPacks(),
          _inventoryService.DeleteCollection(ActiveArenaSession.Id)
        });
        yield return StartCoroutine(InternalRefresh());
      }
    }
    yield return reward;
  }
}
