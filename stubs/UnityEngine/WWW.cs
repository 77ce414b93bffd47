// Stand-in for the Unity engine: WWW, real HTTP requests through System.Net.Http, read on the frame thread once done.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task<HttpResponseMessage> request;
        bool done;
        byte[] body = new byte[0];
        Texture2D tex;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) req.Content = new ByteArrayContent(postData);
            foreach (var h in headers ?? new Dictionary<string, string>())
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            request = Task.Run(async () =>
            {
                var r = await http.SendAsync(req);
                await r.Content.LoadIntoBufferAsync();
                return r;
            });
        }

        /// <summary>
        /// The version is ignored and nothing is cached in this stub, unlike Unity, whose
        /// LoadFromCacheOrDownload keeps asset bundles in its cache by version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public string url { get; }
        public bool isDone
        {
            get
            {
                if (done || !request.IsCompleted) return done;
                if (request.IsFaulted) err = request.Exception.GetBaseException().Message;
                else
                {
                    var r = request.Result;
                    body = r.Content.ReadAsByteArrayAsync().Result;
                    if ((int)r.StatusCode >= 400) err = $"{(int)r.StatusCode} {r.ReasonPhrase}";
                    foreach (var h in r.Headers.Concat(r.Content.Headers)) responseHeaders[h.Key] = string.Join(", ", h.Value);
                }
                return done = true;
            }
        }
        public override bool keepWaiting => !isDone;
        public float progress => isDone ? 1 : 0;
        string err;
        public string error => isDone ? err : null;
        public byte[] bytes => isDone ? body : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Texture2D texture => isDone ? tex ??= new Texture2D { name = url } : null;
        AssetBundle bundle;
        public AssetBundle assetBundle => isDone && err == null ? bundle ??= new AssetBundle { name = url } : null;
        public void Dispose() { }
    }
}
