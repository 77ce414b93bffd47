using UnityEngine;
using System;

namespace OBDALIA.ObjectRegistry
{
	// An arbitrary dependency attribute used to pass to the registry when performing dependency injection.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Parameter)]
	public class ObjectRegistryDependencyAttribute: System.Attribute {
		#region Attribute Requirements

		// used to uniquely identify the object in the registry
		public string PartitionName {
			get;
			private set;
		}

		// used to request for the dependency to be non null at resolution time
		public bool WaitForInitialization {
			get;
			private set;
		}

		#endregion
		#region Construction

		// Constructor - base
		public ObjectRegistryDependencyAttribute() : this(null, true) {
		}

		// Constructor - wait for initialization
		public ObjectRegistryDependencyAttribute(bool waitForInitialization) : this(null, waitForInitialization) {
		}

		// Constructor - partition by name
		public ObjectRegistryDependencyAttribute(string partitionName) : this(partitionName, true) {
		}

		// Constructor - parition & wait for initialization
		public ObjectRegistryDependencyAttribute(string partitionName, bool waitForInitialization) {
			PartitionName = partitionName;
			WaitForInitialization = waitForInitialization;
		}
		#endregion
	}
}
