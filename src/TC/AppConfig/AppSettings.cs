using UnityEngine;

namespace TC.AppConfig
{
    /// <summary>
    /// The app's identity towards the backend and the build configuration in use.
    /// </summary>
    public class AppSettings : ScriptableObject
    {
        public int AppId;
        public string AppName;
        public string AppVersion;
        public string Platform;
        public string AccessId;
        public string SecretId;
        public int DataVersion;
        public int AssetVersion;
        public BuildConfig ActiveBuildConfig;
    }
}
