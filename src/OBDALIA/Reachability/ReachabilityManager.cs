using UnityEngine;
using OBDALIA.Reachability;

namespace OBDALIA.Reachability
{
	public class ReachabilityManager : MonoBehaviour, IReachability
	{
		/// <summary>
		/// Called when the reachability status has changed.
		/// </summary>
		public event System.Action<NetworkStatus> 		StatusUpdated;

		/// <summary>
		/// The network status.
		/// </summary>
		public NetworkStatus 												Status
		{
			get 
			{
				return _status;
			}
			private set
			{
				// The event fires only when the status actually changes, so repeated identical
				// reports from the plugin stay silent.
				if (value != _status)
				{
					_status = value;

					if (null != StatusUpdated)
						StatusUpdated(value);
				}
			}
		}

		private NetworkStatus								_status;

		/// JAVA STUFF

		private AndroidJavaClass		_ajc;
		private AndroidJavaObject		_ca;

		/// MONOBEHAVIOUR

		public void Awake()
		{

		}

		/// <summary>
		/// The plugin receives this GameObject's name so it can send status strings back to
		/// OnNetworkStatusUpdated; renaming the object breaks that callback.
		/// </summary>
		public void Start()
		{
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			_ca = jc.GetStatic<AndroidJavaObject> ("currentActivity");

			_ajc = new AndroidJavaClass ("com.fentario.unity.plugins.reachability.ReachabilityManager");
			_ajc.CallStatic ("init", _ca, base.name);
		}

		/// <summary>
		/// Calls when we get the notification back from the network change receiver.
		/// </summary>
		/// <param name="status">Status.</param>
		private void OnNetworkStatusUpdated(string status)
		{
			// Any value other than a case-insensitive "true" counts as unreachable. A null status
			// would throw here.
			bool connected = status.ToLower ().Equals ("true");

			Status = connected ? NetworkStatus.ONLINE : NetworkStatus.OFFLINE;
		}

		/// <summary>
		/// Initializes the java plugin.
		/// </summary>
		private void NetworkInit()
		{
			_ajc.CallStatic ("init", _ca, base.name);
		}
	}
}
