/*
 * Singleton settings asset listing the initializer prefabs that Registry.RefreshBindings clones
 * under the registry root, skipping null entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using OBDALIA.AppConfig;

namespace OBDALIA.ObjectRegistry
{
	[Serializable]
	public class RegistrySettings: EditableScriptableSingleton<RegistrySettings> {
		#region Members

		// initializers to instantiate and destroy
		[SerializeField]
		public List<GameObject> Initializers;

		#endregion
		#region Handle Reset

		/// <summary>
		/// Adds nothing beyond the base singleton's own enable handling.
		/// </summary>
		public override void OnEnable() {
			base.OnEnable();
		}

		#endregion
	}
}
