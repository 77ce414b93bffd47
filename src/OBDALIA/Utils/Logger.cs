using System;
using UnityEngine;

namespace OBDALIA.Utils
{
    /// <summary>
    /// Log sinks as delegates, so a host can redirect them; they write to the Unity console by default.
    /// </summary>
    public static class Logger
    {
        public static Action<string> Log = message => Debug.Log(message);
        public static Action<string> LogWarning = message => Debug.LogWarning(message);
        public static Action<string> LogError = message => Debug.LogError(message);
    }
}
