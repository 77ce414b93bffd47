using OBDALIA.ObjectRegistry;
using System.Collections;
using UnityEngine;
using System;
using CoreExtensions;
using Logger = OBDALIA.Utils.Logger;

namespace OBDALIA.ObjectRegistry
{
	// A base class for services to simplify their management in the registry
	public class BaseService : MonoBehaviour, IObjectRegistryClient, IService {

		#region Base Service

		// invoked when the service has initialized
		public static event Action<IService> InitSucceeded;

		// invoked when the service has failed to initialize
		public static event Action<IService> InitFailed;

		// an overriden method used to asynchronously evaluate the status of the service
		public ServiceStatus Status {
			get;
			protected set;
		}

		// called during the awake phase of Unity's object
		// lifecycle
		public virtual void Awake() {
			// report status as initializing
			Status = ServiceStatus.INITIALIZING;

			// inject any dependencies
			this.InjectObjectRegistryDependencies();
		}

		// called during the start phase of Unity's object
		// lifecycle
		public virtual IEnumerator Start() {
			// wait for dependency objects to be in non null states
			AsyncRoutine<bool> serviceDependenciesRoutine = new AsyncRoutine<bool>(this.WaitForServiceDependencies());
			yield return this.StartAndWaitFor(serviceDependenciesRoutine);

			// if dependencies could not resolve, handle failure
			if (!serviceDependenciesRoutine.Value) {
				Status = ServiceStatus.FAILED;
			} else {
				// wait for dynamic initialization requirements to be met
				AsyncRoutine<bool> initializationRequirementsRoutine = new AsyncRoutine<bool>(WaitForInitializationRequirements());
				yield return this.StartAndWaitFor(initializationRequirementsRoutine);

				// if dependencies could not resolve, handle failure
				if (!initializationRequirementsRoutine.Value) {
					Status = ServiceStatus.FAILED;
				} else {
					// attempt initialization
					var initRoutine = new AsyncRoutine(Initialize());
					yield return this.StartAndWaitFor(initRoutine);

					// update status based upon results
					if (initRoutine.Exception == null) {
						Status = ServiceStatus.READY;
					} else {
						Logger.LogError(string.Format("Service {0} initialization exception:\n{1}", GetType().Name, initRoutine.Exception));
						Status = ServiceStatus.FAILED;
					}
				}
			}

			// invoke completion callbacks
			if (Status == ServiceStatus.READY && InitSucceeded != null) {
				InitSucceeded(this);
			}
			if (Status == ServiceStatus.FAILED && InitFailed != null) {
				InitFailed(this);
			}
		}

		// indicates service readiness
		public bool IsReady {
			get {
				return Status == ServiceStatus.READY;
			}
		}

		#endregion
		#region Handle Initialization

		// implement default initialize, returning immediately
		protected virtual IEnumerator Initialize() {
			yield break;
		}

		// wait for dynamic initialization requirements, returning immediately
		protected virtual IEnumerator WaitForInitializationRequirements() {
			// The default passes by producing true; overrides must yield true to let
			// initialization continue.
			yield return true;
		}

		#endregion
	}
}
