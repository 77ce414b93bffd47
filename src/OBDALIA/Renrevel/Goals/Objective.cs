/*
 * Base data object for an objective tied to a goal: its fields are read from JSON, and the Goal is
 * looked up lazily through the goal service taken from the object registry. The enabled, active
 * and award-available flags all delegate to that service and stay false while no goal is resolved.
 */
using UnityEngine;
using JsonFx.Json;
using OBDALIA.Data;
using TC.Data;
using OBDALIA.ObjectRegistry;

namespace OBDALIA.Renrevel.Goals
{
	public abstract class Objective : IIdReferenceable, IDataObject
	{
		protected string _goalId;

		[JsonName("icon", JsonNameAttribute.ReadWriteMode.ReadWrite)]
		protected string _iconName;

		[JsonIgnore]
		protected Goal _goal;

		[JsonIgnore]
		protected RegistryObjectReference<global::IGoalService> _goalServiceRef = new RegistryObjectReference<global::IGoalService>(null);

		public string Id { get; protected set; }

		public string Name { get; protected set; }

		public string Description { get; protected set; }

		public string RewardMessage { get; protected set; }

		[JsonIgnore]
		protected global::IGoalService _goalService
		{
			get
			{
				return _goalServiceRef.Get();
			}
		}

		[JsonIgnore]
		public Goal Goal
		{
			get
			{
				// The goal is cached only once it is found; while the service is not ready or the
				// lookup returns null, each read tries again.
				if (_goal == null && _goalService.IsReady)
				{
					_goal = _goalService.GetGoal(_goalId);
				}
				return _goal;
			}
		}

		[JsonIgnore]
		public virtual bool IsEnabled
		{
			get
			{
				return Goal != null && _goalService.IsEnabled(Goal);
			}
		}

		[JsonIgnore]
		public virtual bool IsActive
		{
			get
			{
				return Goal != null && _goalService.IsActive(Goal);
			}
		}

		[JsonIgnore]
		public virtual bool AwardAvailable
		{
			get
			{
				return Goal != null && _goalService.CanRequestAward(Goal);
			}
		}

		[JsonIgnore]
		public Sprite Icon
		{
			get
			{
				// Loads the sprite from Resources under Textures/Icons on every read; nothing is
				// cached here.
				return Resources.Load<Sprite>(string.Format("Textures/Icons/{0}", _iconName));
			}
		}
	}
}
