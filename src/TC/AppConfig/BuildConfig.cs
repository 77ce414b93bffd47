using UnityEngine;

namespace TC.AppConfig
{
    /// <summary>
    /// Endpoints of one environment: the REST API, the asset host and the pub/sub service.
    /// </summary>
    public class BuildConfig : ScriptableObject
    {
        public string ApiServer;
        public string ApiPath;
        public string DirectAssetServer;
        public string PubnubPublishKey;
        public string PubnubSubscribeKey;
        public string PubnubOrigin;
    }
}
