/*
 * Describes an achievement by its per-provider ids and its texts. The first read of Goal, Stat or
 * Requirement looks up its goal by id in the data cache. Init keeps only the first criterion of
 * the first milestone, as the stat name and the integer requirement.
 */
using System.Collections.Generic;

using OBDALIA.Renrevel.Account;
using OBDALIA.Data;

namespace OBDALIA.Social
{
	public class Achievement : TC.Data.IIdReferenceable, TC.Data.IDataObject
	{
		public string						Id { get; protected set; }

		public Dictionary<ProviderType, string>		ProviderIds { get; protected set; }

		public string						Name { get; protected set; }
		public string						Description { get; protected set; }

		public string						RewardMessage { get; protected set; }

		/// <summary>
		/// Internal Stuff
		/// </summary>
		
		[JsonFx.Json.JsonIgnore]
		protected bool						_initialized;

		[JsonFx.Json.JsonIgnore]
		protected Renrevel.Goals.Goal		_goal;

		[JsonFx.Json.JsonIgnore]
		protected string					_stat;

		[JsonFx.Json.JsonIgnore]
		protected int						_requirement;

		/// <summary>
		/// Unlike the fields above, this one is not marked JsonIgnore; Init uses it as the key for
		/// the cache lookup.
		/// </summary>
		protected string					_goalId;

		/// Each milestone only contributes its first stat/value.
		[JsonFx.Json.JsonIgnore]
		protected void Init()
		{
			// The flag is set only after the lookup and loops finish, so if any step throws, the
			// next property read tries again.
			if (_initialized)
				return;

			_goal = TC.Data.DataCache.Find<OBDALIA.Renrevel.Goals.Goal> (_goalId);

			foreach (var milestone in _goal.Milestones)
			{
				foreach (var crit in milestone.Criteria)
				{
					_stat = crit.Key;
					_requirement = (int)crit.Value[0].Value;
					break;
				}
				// Both breaks exit after the first criterion of the first milestone. With no
				// milestones or no criteria, Stat stays null and Requirement stays 0.
				break;
			}

			_initialized = true;
		}


		[JsonFx.Json.JsonIgnore]
		public Renrevel.Goals.Goal			Goal { get { Init (); return _goal; } }

		[JsonFx.Json.JsonIgnore]
		public string						Stat { get { Init (); return _stat; } }

		[JsonFx.Json.JsonIgnore]
		public int							Requirement { get { Init (); return _requirement; } }
	}
}
