/*
 * Reads and updates a player's goal progress through the "goals" endpoints. GoalProgress is the
 * per-account record of stat counters that the milestone checks in GoalAPI read. GoalClient builds
 * "goals" or "goals/{id}" paths and sends them through the inherited connection.
 * UpdateGoalProgress turns stat increments and two flags into a list of ServerDataOperation
 * entries sent as one PATCH.
 */
using System;
using System.Collections.Generic;
using OBDALIA.Renrevel.Account;

namespace OBDALIA.Renrevel.Goals
{
	public class GoalProgress
	{
		public GoalProgress() { }

		public string Id { get; protected set; }
		public string AccountId { get; protected set; }
		public string GoalId { get; protected set; }
		/// <summary>
		/// The counters come from the JSON key "stats" and map each stat name to its current value.
		/// </summary>
		[JsonFx.Json.JsonName("stats", JsonFx.Json.JsonNameAttribute.ReadWriteMode.ReadWrite)]
		public Dictionary<string, int> StatValues { get; protected set; }

		public DateTime LastRewardedAt { get; protected set; }
		public DateTime CreatedAt { get; protected set; }
		public DateTime UpdatedAt { get; protected set; }
	}

	public class GoalClient<TServerMessage> : BaseClient<TServerMessage>, IGoalClient
		where TServerMessage : class
	{
		protected const string PATH = "goals";

		public GoalClient() {}

		/// <summary>
		/// For id "g1" this gives "goals/g1".
		/// </summary>
		protected string BuildAction(string id) {
			return string.Format("{0}/{1}", PATH, id);
		}
		
		public IAsyncAPICall<GoalResponse> GetGoalProgress(string id, Action<GoalResponse> callback, Action<APIError> errorCallback) {
			return _connection.GetObject<GoalResponse>(BuildAction(id), callback, errorCallback, OnGetGoalProgressComplete);
		}

		/// <summary>
		/// Without an id, the request targets the bare "goals" path and returns every progress
		/// record in a GoalsResponse.
		/// </summary>
		public IAsyncAPICall<GoalsResponse> GetGoalProgress(Action<GoalsResponse> callback, Action<APIError> errorCallback) {
			return _connection.GetObject<GoalsResponse>(PATH, callback, errorCallback, OnGetGoalsProgressComplete);
		}

		public IAsyncAPICall<GoalResponse> UpdateGoalProgress(string id, Dictionary<string, int> values, bool award, bool reset, Action<GoalResponse> callback, Action<APIError> errorCallback) {
			// Operations are listed as all stat ADDs first, then AWARD, then RESET_STATS. Values
			// {"wins": 1} with award true and reset false give [ADD /stats/wins 1, AWARD]. A null
			// values map adds no stat operations, and if nothing is set an empty list is still
			// sent.
			var operations = new List<ServerDataOperation>();
			if (values != null) {
				foreach(var value in values) {
					operations.Add(new ServerDataOperation(OperationType.ADD, "/stats/" + value.Key, value.Value));
				}
			}
			if (award) {
				operations.Add(new ServerDataOperation(OperationType.AWARD));
			}
			if (reset) {
				operations.Add(new ServerDataOperation(OperationType.RESET_STATS));
			}
			return _connection.UploadObject<GoalResponse>(BuildAction(id), "PATCH", operations, callback, errorCallback, OnGoalProgressUpdated);
		}

		protected virtual void OnGetGoalProgressComplete(GoalResponse response) {}
		protected virtual void OnGetGoalsProgressComplete(GoalsResponse response) {}
		protected virtual void OnGoalProgressUpdated(GoalResponse response) {}
	}
}
