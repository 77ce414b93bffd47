/*
 * Holds goal definitions and the logic that checks a player's stat counters against them. A Goal
 * lists milestones, each with awards and criteria. A criterion maps a stat name to one or more
 * comparisons, and a milestone is complete only when every comparison holds.
 * GetCompletedMilestones passes a GoalProgress's stat values to each milestone's IsComplete, which
 * asks each GoalRequirement in turn. The response classes wrap progress records under the server's
 * JSON keys.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using OBDALIA.Data;
using TC.Data;
using OBDALIA.Renrevel.Account;

namespace OBDALIA.Renrevel.Goals
{
	public class Goal : IIdReferenceable, IDataObject
	{
		public Goal() { }

		public string Id { get; protected set; }
		public GoalType Type { get; protected set; }
		public string Description { get; protected set; }
		/// <summary>
		/// Milestones are read from the JSON key "rewards".
		/// </summary>
		[JsonName("rewards", JsonNameAttribute.ReadWriteMode.ReadWrite)]
		public GoalMilestone[] Milestones { get; protected set; }

		public Dictionary<string, int> StatReset { get; protected set; }

		public GoalLimits Limits { get; protected set; }

		public DateTime StartAt { get; protected set; }
		public DateTime EndAt { get; protected set; }

		/// <summary>
		/// Keeps the milestones in their listed order and returns only those whose criteria all
		/// pass against progress.StatValues. The result is a new array, possibly empty.
		/// </summary>
		public GoalMilestone[] GetCompletedMilestones(GoalProgress progress) {
			var collection = new List<GoalMilestone>(Milestones);
			return collection.FindAll(x => x.IsComplete(progress.StatValues)).ToArray();
		}
	}

	public class GoalMilestone
	{
		public GoalMilestone() { }

		public string Id { get; protected set; }
		public GoalAward Awards { get; protected set; }
		/// <summary>
		/// Assigning this rebuilds Criteria from scratch. For example, {"wins": {GTE: 5, LT: 10}}
		/// becomes Criteria["wins"] = [GTE 5, LT 10]. Criteria itself is excluded from JSON
		/// mapping, so this setter is how it gets filled here.
		/// </summary>
		protected Dictionary<string, Dictionary<ComparisonOperator, int>> _criteria {
			set {
				Criteria = new Dictionary<string, GoalRequirement[]>();
				foreach(var criterion in value) {
					var requirements = new List<GoalRequirement>();
					var key = criterion.Key;
					foreach(var constraint in criterion.Value) {
						requirements.Add(new GoalRequirement(constraint.Key, constraint.Value));
					}
					Criteria[key] = requirements.ToArray();
				}
			}
		}

		[JsonIgnore]
		public Dictionary<string, GoalRequirement[]> Criteria { get; protected set; }

		public string MessageText { get; protected set; }
		public string MessageType { get; protected set; }

		public bool IsComplete(Dictionary<string, int> statValues) {
			foreach(var criterion in Criteria) {
				var key = criterion.Key;
				// A stat missing from statValues counts as 0. A requirement of LT 3 therefore
				// passes for a stat never recorded, while GTE 1 fails.
				var statValue = statValues.ContainsKey(key) ? statValues[key] : 0;
				foreach(var constraint in criterion.Value) {
					if (!constraint.IsComplete(statValue))
						return false;
				}
			}
			// This is reached only when no requirement failed, so a milestone with no criteria
			// counts as complete.
			return true;
		}
	}

	public class GoalRequirement
	{
		public GoalRequirement(ComparisonOperator op, int value) {
			Op = op;
			Value = value;
		}

		public ComparisonOperator Op { get; protected set; }
		public int Value { get; protected set; }

		/// <summary>
		/// The stat is the left operand. With Op GTE and Value 5, a stat of 5 passes and 4 fails.
		/// With LTE 3, a stat of 3 passes.
		/// </summary>
		public bool IsComplete(int statValue) {
			switch(Op) {
				case ComparisonOperator.EQ:
					return statValue == Value;
				case ComparisonOperator.GT:
					return statValue > Value;
				case ComparisonOperator.GTE:
					return statValue >= Value;
				case ComparisonOperator.LT:
					return statValue < Value;
				case ComparisonOperator.LTE:
					return statValue <= Value;
				// Any operator outside the five handled above is never counted as met.
				default:
					return false;
			}
		}
	}

	public class GoalAward
	{
		public GoalAward() { }

		public CurrencyValues Currencies { get; protected set; }
		public PackAward[] Packs { get; protected set; }
	}

	public class PackAward
	{
		public PackAward() { }

		public string CardSeriesId { get; protected set; }
		public int Quantity { get; protected set; }
	}

	public class GoalLimits
	{
		public GoalLimits() { }

		public GoalPeriod Period { get; protected set; }
	}

	public class GoalResponse
	{
		public GoalResponse() { }

		[JsonName("goal_counter", JsonNameAttribute.ReadWriteMode.ReadWrite)]
		public GoalProgress Progress { get; protected set; }
	}

	public class GoalsResponse
	{
		public GoalsResponse() { }

		[JsonName("goal_counters", JsonNameAttribute.ReadWriteMode.ReadWrite)]
		public GoalProgress[] Progress { get; protected set; }
	}
}
