/*
 * Links objectives of type TObjective to goals. Initialize loads all cached objectives, indexes by
 * goal id those whose goal resolves, and requests any award that is already available. After that,
 * stat increments push progress to each enabled objective's goal, a progress update requests the
 * award when one is available, and a granted award resets the goal's progress. Reward server
 * messages of RewardMessageType are hidden when they arrive and grouped per objective in
 * PendingRewards. The event handlers check IsReady or null before using _objectivesByGoalId.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreExtensions;
using OBDALIA.Utils;
using OBDALIA.Utils.Generic;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Data;
using TC.Data;
using Logger = OBDALIA.Utils.Logger;

/**
 * Service for handling goals that reward users
 * Cards, coins, boosters etc.
 */

namespace OBDALIA.Renrevel.Goals
{
	public abstract class ObjectiveService<TServerMessage, TObjective> : OBDALIA.ObjectRegistry.BaseService
		where TServerMessage : global::ServerMessage
		where TObjective : Objective
	{
		[ObjectRegistryDependency] protected global::IGoalService _goalService;
		[ObjectRegistryDependency] protected global::StatRouter _stats;
		[ObjectRegistryDependency] protected global::IServerMessageInbox<TServerMessage> _serverMessageInbox;

		/// <summary>
		/// Subclasses name the server message type that carries their rewards; it selects messages
		/// both for hiding and for PendingRewards.
		/// </summary>
		protected abstract string RewardMessageType { get; }

		/// <summary>
		/// Keyed by goal id; when two objectives share a goal, the one read later from the data
		/// cache replaces the earlier one.
		/// </summary>
		protected Dictionary<string, TObjective> _objectivesByGoalId;

		public void OnEnable()
		{
			_stats.StatsIncremented += OnStatsIncremented;
			_goalService.GoalProgressUpdated += OnGoalUpdated;
			_goalService.GoalAwarded += OnGoalAwarded;
			_serverMessageInbox.NewMessagesReceived += OnNewMessagesReceived;
		}

		public void OnDisable()
		{
			_stats.StatsIncremented -= OnStatsIncremented;
			_goalService.GoalProgressUpdated -= OnGoalUpdated;
			_goalService.GoalAwarded -= OnGoalAwarded;
			_serverMessageInbox.NewMessagesReceived -= OnNewMessagesReceived;
		}

		/// <summary>
		/// Dictionary of server messages meant to rewards users with something tied to this goal.
		/// </summary>
		/// <value>The server reward messages for goal.</value>
		public Dictionary<TObjective, TServerMessage[]> PendingRewards
		{
			get
			{
				// Only messages with data and a non-empty goal id are taken, so the grouping below
				// never keys on null or an empty id.
				var rewardMessages = _serverMessageInbox.FindActiveMessages(
					(x) => x.Type == RewardMessageType
					&& x.Data != null && !string.IsNullOrEmpty(x.Data.GoalId)
				);
				var rewardMessagesGoalId = new Dictionary<string, List<TServerMessage>>();

				// bin messages per unique goal:
				foreach (var message in rewardMessages)
				{
					var goalId = message.Data.GoalId;

					if (!rewardMessagesGoalId.ContainsKey(goalId))
					{
						rewardMessagesGoalId[goalId] = new List<TServerMessage>();
					}

					rewardMessagesGoalId[goalId].Add(message);
				}
				
				var goalMessages = new Dictionary<TObjective, TServerMessage[]>();

				// find _objectives for each bin:
				foreach (var item in rewardMessagesGoalId)
				{
					var goalId = item.Key;

					// Groups for goals without an indexed objective are dropped. For example,
					// messages for goals A, A and B with only A indexed give one entry holding two
					// messages.
					if (_objectivesByGoalId.ContainsKey(goalId))
					{
						goalMessages[_objectivesByGoalId[item.Key]] = item.Value.ToArray();
					}
				}

				return goalMessages;
			}
		}

		protected virtual void OnNewMessagesReceived(TServerMessage[] messages)
		{
			// messages being show for the first time are passed as the param

			var unreadMessages = new List<TServerMessage>(messages);
			// Sets Hidden on each reward message; the list copy only feeds FindAll, and the flag
			// changes on the message objects themselves.
			unreadMessages.FindAll(x => x.Type == RewardMessageType).ForEach(x => x.Hidden = true);
		}

		protected void OnStatsIncremented(Dictionary<string, int> amounts)
		{
			if (!IsReady) return;

			// Every indexed objective gets the same amounts, and subclasses can filter them in
			// OnObjectiveStatsIncremented.
			foreach (var objective in _objectivesByGoalId.Values)
			{
				OnObjectiveStatsIncremented(objective, amounts);
			}
		}

		protected virtual void OnObjectiveStatsIncremented(TObjective objective, Dictionary<string, int> amounts)
		{
			if (objective.IsEnabled)
			{
				// Each enabled objective starts its own coroutine, so updates for several goals
				// run side by side.
				StartCoroutine(UpdateObjectiveGoalStats(objective, amounts));
			}
		}

		protected IEnumerator UpdateObjectiveGoalStats(TObjective objective, Dictionary<string, int> amounts)
		{
			var updateOp = _goalService.UpdateProgress(objective.Goal, amounts);

			yield return this.WaitFor(updateOp);
			
			// A failed update is only logged, and the amounts are not retried.
			if (!updateOp.Value)
			{
				Logger.LogWarning("Unable to update goal: " + objective.Goal.Id);
			}
		}

		protected void OnGoalUpdated(Goal goal)
		{
			if (!IsReady) return;

			if (_objectivesByGoalId.ContainsKey(goal.Id))
			{
				OnObjectiveGoalUpdated(_objectivesByGoalId[goal.Id]);
			}
		}

		protected virtual void OnObjectiveGoalUpdated(TObjective objective)
		{
			if (objective.AwardAvailable)
			{
				StartCoroutine(RequestObjectiveAward(objective));
			}
		}

		/// <summary>
		/// Resets the goal's progress only after the award is granted; each failure is logged and
		/// nothing is retried.
		/// </summary>
		protected IEnumerator RequestObjectiveAward(TObjective objective)
		{
			var goal = objective.Goal;
			var awardRequest = _goalService.RequestAward(goal);

			yield return this.WaitFor(awardRequest);

			if (awardRequest.Value)
			{
				var resetOp = _goalService.ResetProgress(goal);

				yield return this.WaitFor(resetOp);

				if (!resetOp.Value)
				{
					Logger.LogError("Unable to reset goal: " + goal.Id);
				}
			}
			else
			{
				Logger.LogError("Failed to request award for goal: " + goal.Id);
			}
		}

		protected void OnGoalAwarded(Goal goal, GoalMilestone[] completedMilestones)
		{
			// The dictionary is null until Initialize has run.
			if (_objectivesByGoalId == null) return;

			if (_objectivesByGoalId.ContainsKey(goal.Id))
			{
				OnObjectiveGoalAwarded(_objectivesByGoalId[goal.Id], completedMilestones);
			}
		}

		/// <summary>
		/// Empty hook for subclasses, called only for awarded goals that have an indexed objective.
		/// </summary>
		protected virtual void OnObjectiveGoalAwarded(TObjective objective, GoalMilestone[] completedMilestones)
		{
		}

		protected override IEnumerator Initialize()
	    {
			// Messages already in the inbox are hidden in the same way as new ones before any
			// objectives are indexed.
			OnNewMessagesReceived(_serverMessageInbox.ActiveMessages);

			var objectives = DataCache.Find<TObjective>().ToList();

			_objectivesByGoalId = new Dictionary<string, TObjective>();
			var initializers = new List<IEnumerator>();
			
			foreach (var objective in objectives)
			{
				// An objective whose goal does not resolve now is left out of the index and gets
				// no initializer, so later events ignore it.
				if (objective.Goal != null)
				{
					var goal = objective.Goal;
					_objectivesByGoalId[goal.Id] = objective;

					initializers.Add(InitializeObjective(objective));
				}
			}

			// The award requests run in parallel, and Initialize finishes only after every one of
			// them has ended.
			yield return this.StartAndWaitForParallelExecution(initializers);
	    }

		protected virtual IEnumerator InitializeObjective(TObjective objective)
		{
			// Collects any award that is already available at startup.
			if (objective.AwardAvailable)
			{
				yield return this.StartAndWaitFor(RequestObjectiveAward(objective));
			}
		}

	}
}
