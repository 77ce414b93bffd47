using System.Collections;
using System.Collections.Generic;

namespace OBDALIA.ObjectRegistry
{
	public static class ObjectRegistryExtensions
	{
		/* find an objec in a different partition */
		public static T FindRegistryObject<T>(this IObjectRegistryClient client, string partitionName=null) where T : class
		{
			return Registry.Find<T>(partitionName);
		}

		/* Allows other objects to have their initialize dependencies injected */
		public static void InjectObjectRegistryDependencies(this IObjectRegistryClient client)
		{
			Registry.InjectDependencies(client);
		}

		public static T[] GetObjectRegistryDependencies<T>(this IObjectRegistryClient client) where T : class
		{
			return Registry.GetInitializationDependencies<T>(client);
		}

		/// <summary>
		/// Coroutine that yields null once per pass while any dependency is INITIALIZING, then
		/// yields true. It yields false and stops at the first FAILED, which is checked before
		/// INITIALIZING.
		/// </summary>
		public static IEnumerator WaitForServiceDependencies(this IObjectRegistryClient client)
		{
			IService[] dependencies = Registry.GetInitializationDependencies<IService>(client);
			bool done = false;
			while (!done) {
				done = true;
				foreach (var service in dependencies) {
					if (service.Status == ServiceStatus.FAILED) {
						yield return false;
						yield break;
					}
					if (service.Status == ServiceStatus.INITIALIZING) {
						done = false;
					}
				}
				// Yields null even on the final pass, so even with no dependencies a frame passes
				// before true.
				yield return null;
			}
			yield return true;
		}
	}

	/* Generic class hanlding a reference to an object in the Registry
	 * Simple supports caching of the instance after first reference*/
	public class RegistryObjectReference<T> where T : class
	{
		private string _partitionName = null;
		private T _instance;

		public RegistryObjectReference(string partitionName=null)
		{
			_partitionName = partitionName;
		}

		public T Get()
		{
			// Only a non-null result is cached. A null result is looked up again on the next Get.
			if (_instance == null) {
				_instance = Registry.Find<T>(_partitionName);
			}
			return _instance;
		}
	}
}
