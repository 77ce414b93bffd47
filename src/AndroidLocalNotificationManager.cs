/*
 * Bridges C# calls to a Java notification class through Unity's Android interop. Init, run from
 * Start, caches the current activity and the Java class. Show, Schedule, Cancel and
 * ClearNotifications each pass that activity and their own arguments to a static Java method. Both
 * fields are set only in Start, so these methods must not be called before Start has run. Awake
 * keeps the object alive across scene loads.
 */
using UnityEngine;

public class AndroidLocalNotificationManager : MonoBehaviour
{
    AndroidJavaClass _ajc;
    AndroidJavaObject _ca;

    static AndroidLocalNotificationManager _instance = null;

    public static AndroidLocalNotificationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // The search result is cached; if no instance exists in the scene, this stays null
                // and the scene is searched again on the next access.
                _instance = (AndroidLocalNotificationManager)FindObjectOfType(typeof(AndroidLocalNotificationManager));
            }
            return _instance;
        }
    }

    //1970 January 1st 00:00:00 UTC
    private static System.DateTime _1970101 = new System.DateTime(1970, 1, 1, 00, 00, 00, System.DateTimeKind.Utc);

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void Start()
    {
        this.Init();
    }

    public void Show(int notificationId, string title, string message)
    {
        _ajc.CallStatic("show", _ca, notificationId, title, message);
    }

    public void Schedule(int notificationId, string title, string message, System.DateTime time)
    {
        Debug.Log("Scheduling " + notificationId);
        // The Java side receives milliseconds since the Unix epoch in UTC. The time is converted
        // to UTC first, so local and UTC inputs give the same result; for example, 1970-01-02
        // 00:00 UTC becomes 86400000.
        _ajc.CallStatic("schedule", _ca, notificationId, title, message, (long)(time.ToUniversalTime()-_1970101).TotalMilliseconds);
    }

    /// <summary>
    /// Cancel previously scheduled notifications before they fire.
    /// </summary>
    public void Cancel(int notificationId)
    {
        _ajc.CallStatic("cancel", _ca, notificationId);
    }

    public void ClearNotifications(int notificationId)
    {
        _ajc.CallStatic("clearNotifications", _ca); 
    }

    private void Init()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // pulls current context (activity) from the UnityPlayer
        _ca = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        _ajc = new AndroidJavaClass("com.fentario.unity.plugins.push.LocalNotificationManager");
    }
}
