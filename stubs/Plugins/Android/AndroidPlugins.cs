// Stand-in for the game's Android Java plug-ins (reachability, local notifications, Amazon push), answering AndroidJavaClass calls.
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine;

[JavaClass("com.fentario.unity.plugins.reachability.ReachabilityManager")]
public static class ReachabilityPlugin
{
	/// <summary>init(activity, objectName): reports the device's network state back to that object, as the Java receiver does.</summary>
	public static object CallStatic(string method, object[] args)
	{
		var target = (string)args[1];
		var up = NetworkInterface.GetAllNetworkInterfaces().Any(i => i.OperationalStatus == OperationalStatus.Up);
		PluginRunner.Later(() => GameObject.Find(target)?.SendMessage("OnNetworkStatusUpdated", up ? "true" : "false"));
		return null;
	}
}

[JavaClass("com.fentario.unity.plugins.push.LocalNotificationManager")]
public static class LocalNotificationPlugin
{
	/// <summary>show/schedule/cancel/clearNotifications: the device's notification tray is not rebuilt; each call is logged.</summary>
	public static object CallStatic(string method, object[] args)
	{
		Debug.Log("local notification " + method + ": " + string.Join(", ", args.Skip(1)));
		return null;
	}
}

[JavaClass("com.fentario.unity.plugins.push.adm.ADMManager")]
public static class AdmPlugin
{
	/// <summary>The push service is not rebuilt: the device never registers.</summary>
	public static object CallStatic(string method, object[] args)
	{
		return method == "isRegistered" ? (object)false : null;
	}
}
