/*
 * Bridges Unity to an Android Java push-messaging plugin. The lazy Instance finds the scene
 * component and runs Init, which stores the current Android activity and passes this GameObject's
 * name to the plugin class. After that, Register, Unregister and IsRegistered call static plugin
 * methods with the stored activity. The private On* handlers forward their strings to static
 * events, and OnMessageReceived first parses its JSON text into a Hashtable.
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;
using System;

public class AdmManager : MonoBehaviour {
	public bool AutoInit;

	private AndroidJavaClass _ajc;
	private AndroidJavaObject _ca;
	
	private static AdmManager _instance;

	public static AdmManager Instance {
		get {
			if (_instance == null) {
				_instance = (AdmManager)FindObjectOfType(typeof(AdmManager));
				// Init runs when this lookup fills the cache; Register, Unregister and
				// IsRegistered depend on it, since _ajc and _ca are only set there.
				_instance.Init();
			}
			return _instance;
		}
	}

	public static event Action<string> RegistrationSucceeded { add { OnRegistrationSucceeded_Event += value; } remove { OnRegistrationSucceeded_Event -= value; } }
	public static event Action<string> RegistrationFailed    { add { OnRegistrationFailed_Event    += value; } remove { OnRegistrationFailed_Event    -= value; } }
	public static event Action         UnregistrationSucceeded { add { OnUnregistrationSucceeded_Event += value; } remove { OnUnregistrationSucceeded_Event -= value; } }
	public static event Action<string> UnregistrationFailed { add { OnUnregistrationFailed_Event += value; } remove { OnUnregistrationFailed_Event -= value; } }
	public static event Action<string> Error                 { add { OnError_Event                 += value; } remove { OnError_Event                 -= value; } }
	public static event Action<Hashtable> MessageReceived    { add { OnMessageReceived_Event       += value; } remove { OnMessageReceived_Event       -= value; } }

	/// <summary>
	/// Each backing delegate starts as an empty handler, so the private handlers below can invoke
	/// it without a null check even when nothing has subscribed; the public events add and remove
	/// handlers on these fields.
	/// </summary>
	private static Action<string>        OnRegistrationSucceeded_Event = delegate(string regId) {};
	private static Action<string>        OnRegistrationFailed_Event    = delegate(string error) {};
	private static Action                OnUnregistrationSucceeded_Event          = delegate() {};
	private static Action<string>        OnUnregistrationFailed_Event  = delegate(string error) {};
	private static Action<string>        OnError_Event                 = delegate(string error) {};
	private static Action<Hashtable>     OnMessageReceived_Event       = delegate(Hashtable message) {};

	public void Awake() {
		if(AutoInit) {
		}
	}
	
	public void Init() {
		Debug.Log("ADM1");
		AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		Debug.Log("ADM2");
		_ca = ajc.GetStatic<AndroidJavaObject>("currentActivity");
		Debug.Log("ADM3");
		_ajc = new AndroidJavaClass("com.fentario.unity.plugins.push.adm.ADMManager");
		Debug.Log("ADM4");
		_ajc.CallStatic("init", name);
		Debug.Log("ADM5");
	}
	
	public void Register() {
		Debug.Log("Register");
		_ajc.CallStatic("register", _ca);
	}
	
	public void Unregister() {
		_ajc.CallStatic("unregister", _ca);
	}
	
	/// <summary>
	/// Always true here; no platform check is made.
	/// </summary>
	public bool IsSupported() {
		return true;
	}
	
	public bool IsRegistered() {
		return _ajc.CallStatic<bool>("isRegistered", _ca);
	}
	
	private void OnRegistrationSucceeded (string reg) { OnRegistrationSucceeded_Event (reg);   }
	private void OnRegistrationFailed    (string error){ OnRegistrationFailed_Event (error);   }
	private void OnUnregistrationSucceeded()           { OnUnregistrationSucceeded_Event(); }
	private void OnUnregistrationFailed  (string error){ OnUnregistrationFailed_Event(error) ; }
	private void OnError (string error)                { OnError_Event (error);                }
	
	private void OnMessageReceived (string message) {
		Debug.Log (message);
		// The raw text is logged, then parsed into a Hashtable; subscribers receive only the
		// parsed table, never the original string.
		OnMessageReceived_Event (JsonReader.Deserialize<Hashtable>(message));
	}
}
