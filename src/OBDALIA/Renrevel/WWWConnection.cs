/*
 * Unity component that sends signed HTTP requests to the configured API server through WWW and
 * hands the results back on the main thread. Each GetObject, DeleteObject or UploadObject call
 * builds a sorted query URL, HMAC-signed headers and a user-agent string, starts the request
 * coroutine and queues the call. GetDataFile does the same for an unsigned download that is
 * checked against an MD5 hash in its URL. On every frame, Update drains the queue: a finished call
 * first pushes the server time and any server messages to listeners and then runs its success or
 * error callbacks, while an unfinished call goes back on the queue. Settings and the serializer
 * must be injected before any request is made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

using JsonFx.Json;

using OBDALIA.Utils;
using OBDALIA.Serialization;
using TC.Serialization;
using OBDALIA.ObjectRegistry;
using OBDALIA.AppConfig;
using TC.AppConfig;
using OBDALIA.Data;

namespace OBDALIA.Renrevel
{
	public class WWWConnection<TServerMessage> : MonoBehaviour, IServerConnection<TServerMessage> where TServerMessage : class
	{
		#region Fields

		public static readonly string CRLF = "\r\n";
        /// <summary>
        /// UTF-8 without a byte-order mark, used for request bodies, the signing string and key,
        /// and checksum input, so no BOM bytes get into any of them.
        /// </summary>
        private static readonly System.Text.UTF8Encoding _charEncoding = new System.Text.UTF8Encoding(false);
		/// <summary>
		/// In seconds. Awake copies it into Timeout, and each Begin falls back to it when a call's
		/// timeout is zero or negative.
		/// </summary>
		public static readonly int DEFAULT_TIMEOUT = 20;

		[ObjectRegistryDependency("JsonFx")]
		protected ISerializer _serializer;

        /// <summary>
        /// Calls that have started but whose callbacks have not yet run. EnqueueCall fills it and
        /// ProcessCallbacks drains it on the main thread.
        /// </summary>
        private Queue<AsyncCall> _activeCalls = new Queue<AsyncCall>();

		private Action<TServerMessage[]> _serverMessagesReceivedEvent;
		private Action<DateTime> _serverTimeUpdatedEvent;
		/// <summary>
		/// Handed to each signed call as GlobalErrorCallback when the call is created. Delegates
		/// are immutable, so a handler added to CallFailed later never hears about that call's
		/// error.
		/// </summary>
		private Action<APIError> _callFailedEvent;

		#endregion

		#region IServerConnection

		public event Action<TServerMessage[]> ServerMessagesReceived
		{
			add { _serverMessagesReceivedEvent += value; }
			remove { _serverMessagesReceivedEvent -= value; }
		}
		public event Action<DateTime> ServerTimeUpdated
		{
			add { _serverTimeUpdatedEvent += value; }
			remove { _serverTimeUpdatedEvent -= value; }
		}
		public event Action<APIError> CallFailed
		{
			add { _callFailedEvent += value; }
			remove { _callFailedEvent -= value; }
		}

		/// <summary>
		/// Fallback token, used in the signature and token header when a request passes no session
		/// id of its own.
		/// </summary>
		public string SessionId
		{
			get;
			set;
		}

		[ObjectRegistryDependency]
		public AppSettings Settings
		{
			get;
			protected set;
		}

		/// <summary>
		/// Seconds per request. Overloads without a timeout argument read it at the moment the call
		/// is made.
		/// </summary>
		public int Timeout
		{
			get;
			set;
		}

		#endregion

		#region Lifecycle Methods

		/// <summary>
		/// DateUtils.ServerTime is set before ServerTimeUpdated is raised, so handlers already see
		/// the new value.
		/// </summary>
		protected void UpdateServerTime(DateTime dt)
		{
			DateUtils.ServerTime = dt;
			if (_serverTimeUpdatedEvent != null)
			{
			    _serverTimeUpdatedEvent(dt);
			}

		}
	
		// Use this for initialization
		public void Awake()
		{
	
			Timeout = DEFAULT_TIMEOUT;
	
		}
	
	
		// Update is called once per frame
		public void Update()
		{
			this.ProcessCallbacks();
		}

		#endregion

		#region Private Async API

		private void EnqueueCall(AsyncCall call)
		{
			_activeCalls.Enqueue(call);
		}

		/// <summary>
		/// Clearing Touched first means each queued call is looked at no more than once per frame:
		/// a requeued call goes to the back with Touched set, and the loop stops when it reaches
		/// the head again. Example: with [A pending, B done], A is requeued as touched, B is
		/// handled and dropped, and then A at the head stops the loop.
		/// </summary>
		private void ProcessCallbacks()
		{
			foreach (var c in _activeCalls)
			{
				c.Touched = false;
			}

			while (_activeCalls.Count > 0 && !_activeCalls.Peek().Touched)
			{
				var call = _activeCalls.Dequeue();
				call.Touched = true;

				// Handled calls leave the queue for good here, and incomplete calls are put back.
				if (call.IsComplete && !call.IsHandled )
				{
					// Update server time before any callbacks / errors.
					if (call.ServerTimestamp > DateTime.MinValue)
					{
						// ServerTimestamp keeps DateTime.MinValue when the call failed or the
						// response had no time, so the update is skipped.
						UpdateServerTime(call.ServerTimestamp);
					}

					//Messages
					this.CheckMessages(call);
					// DoCallback marks the call as handled, then runs either its success callbacks
					// or its error handling.
					call.DoCallback();
				}
				else
				{
					// Still processing, put back on the queue to check later
					_activeCalls.Enqueue(call);
				}
			}
		}

		private void CheckMessages(AsyncCall call)
		{
			// Messages are raised only when the array is non-empty and a listener exists, and
			// always before the call's own callback.
			if (call.Messages != null && call.Messages.Length > 0 && _serverMessagesReceivedEvent != null)
			{
			    _serverMessagesReceivedEvent(call.Messages);
			}
		}

		/// <summary>
		/// The signed path is the relative URL, sorted query string included, with a leading slash.
		/// The coroutine starts before the call is queued, and callbacks only ever run from
		/// ProcessCallbacks on a later Update, even if the request finishes at once.
		/// </summary>
		protected IAsyncAPICall<T> GetObject<T>(string action, Dictionary<string, string> parameters, string sessionId, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class
		{
			string relativeUrl = this.BuildRelativeUrl(action, parameters);
			var headers = this.BuildRequestSignatureHeaders("/" + relativeUrl, "GET", sessionId);
			var userAgent = this.BuildUserAgentString();

            string url = this.Settings.ActiveBuildConfig.ApiServer + relativeUrl;

			var call = new GetCall<T>(_serializer, url, "GET", headers, userAgent, callback, timeout);
			call.InternalCallback = internalCallback;
			call.ErrorCallback = errorCallback;
			call.GlobalErrorCallback = _callFailedEvent;

			this.StartCoroutine(call.Go());
			this.EnqueueCall(call);
			
			return call;
		}

		/// <summary>
		/// Public overloads pass a null session id, so the token comes from SessionId when it is
		/// set.
		/// </summary>
		public IAsyncAPICall<T> GetObject<T>(string action, Dictionary<string, string> parameters, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class
		{
			return this.GetObject(action, parameters, null, callback, errorCallback, internalCallback, this.Timeout);
		}

		public IAsyncAPICall<T> GetObject<T>(string action, Dictionary<string, string> parameters, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class
		{
			return this.GetObject(action, parameters, null, callback, errorCallback, internalCallback, timeout);
		}

		public IAsyncAPICall<T> GetObject<T>(string action, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class
		{
			return this.GetObject<T>(action, null, null, callback, errorCallback, internalCallback, this.Timeout);
		}

		/// <summary>
		/// Same flow as the protected GetObject but with no query parameters, and DELETE is the
		/// signed verb.
		/// </summary>
		protected IAsyncAPICall<T> DeleteObject<T>(string action, string sessionId, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class
		{
			string relativeUrl = this.BuildRelativeUrl(action);

			var headers = this.BuildRequestSignatureHeaders("/" + relativeUrl, "DELETE", sessionId);
			var userAgent = this.BuildUserAgentString();

			string url = this.Settings.ActiveBuildConfig.ApiServer + relativeUrl;

			var call = new DeleteCall<T>(_serializer, url, "DELETE", headers, userAgent, callback, timeout);
			call.InternalCallback = internalCallback;
			call.ErrorCallback = errorCallback;
			call.GlobalErrorCallback = _callFailedEvent;

			this.StartCoroutine(call.Go());
			this.EnqueueCall(call);
			
			return call;
		}

		public IAsyncAPICall<T> DeleteObject<T>(string action, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class
		{
			return this.DeleteObject(action, null, callback, errorCallback, internalCallback, this.Timeout);
		}

		public IAsyncAPICall<T> DeleteObject<T>(string action, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class
		{
			return this.DeleteObject(action, null, callback, errorCallback, internalCallback, timeout);
		}

		/// <summary>
		/// objectToSend is serialized into the request body before the call is built. method goes
		/// unchanged into the signature and the method-override header.
		/// </summary>
		public IAsyncAPICall<T> UploadObject<T>(string action, Dictionary<string, string> parameters, string method, string sessionId, object objectToSend, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class
		{
			string relativeUrl = this.BuildRelativeUrl(action, parameters);
			var headers = this.BuildRequestSignatureHeaders("/" + relativeUrl, method, sessionId);
			var userAgent = this.BuildUserAgentString();
            string url = this.Settings.ActiveBuildConfig.ApiServer + relativeUrl;

			string postData = _serializer.SerializeToText(objectToSend);

			var call = new UploadCall<T>(_serializer, url, method, headers, userAgent, postData, callback, timeout);
			call.InternalCallback = internalCallback;
			call.ErrorCallback = errorCallback;
			call.GlobalErrorCallback = _callFailedEvent;

			this.StartCoroutine(call.Go());
			this.EnqueueCall(call);
			
			return call;
		}

		public IAsyncAPICall<T> UploadObject<T>(string action, Dictionary<string, string> parameters, string method, object objectToSend, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class
		{
			return this.UploadObject(action, parameters, method, null, objectToSend, callback, errorCallback, internalCallback, this.Timeout);
		}

		public IAsyncAPICall<T> UploadObject<T>(string action, Dictionary<string, string> parameters, string method, object objectToSend, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class
		{
			return this.UploadObject(action, parameters, method, null, objectToSend, callback, errorCallback, internalCallback, timeout);
		}

		public IAsyncAPICall<T> UploadObject<T>(string action, string method, object objectToSend, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class
		{
			return this.UploadObject(action, null, method, null, objectToSend, callback, errorCallback, internalCallback, this.Timeout);
		}

        /// <summary>
        /// By default a download gets twice the connection Timeout.
        /// </summary>
        public IAsyncAPICall<JsonData> GetDataFile(string dataUrl, Action<JsonData> callback, Action<APIError> errorCallback)
        {
            return GetDataFile(dataUrl, callback, errorCallback, Timeout*2);
        }

        /// <summary>
        /// Unlike API calls, a download uses the URL exactly as given, with no signature headers,
        /// no user agent and no global error callback, so only errorCallback hears about failures.
        /// </summary>
        public IAsyncAPICall<JsonData> GetDataFile(string dataUrl, Action<JsonData> callback, Action<APIError> errorCallback, int timeout)
        {
			var call = new DownloadCall(_serializer, dataUrl, "GET", callback, errorCallback, timeout);

			this.StartCoroutine(call.Go());
			this.EnqueueCall(call);
			
			return call;
        }
		#endregion

		#region URL Helpers

		private string BuildRelativeUrl(string action)
		{
			// ApiPath is joined to action with no separator, so any needed slash must already be
			// in one of them.
			return string.Format("{0}{1}", this.Settings.ActiveBuildConfig.ApiPath, action);
		}

		private string BuildRelativeUrl(string action, Dictionary<string, string> parameters)
		{
			// Example: with ApiPath "v1/", action "users" and parameters {b:"x y", a:"1", c:null},
			// the result is "v1/users?a=1&b=x%20y". Null values are skipped, and the final
			// Substring removes the trailing "&", or the lone "?" when every value was null.
			string url = this.BuildRelativeUrl(action);
			
			// Query Parameters
			if (parameters != null && parameters.Count > 0)
			{
				url += "?";
				// Sort KVPs by key to keep order identical to request signing.
				var keys = new List<string>(parameters.Keys);
				keys.Sort();
			    for (var i = 0; i < keys.Count; i++)
			    {
			        if (parameters[keys[i]] == null)
			            continue;

			        url += keys[i] + "=" + Uri.EscapeDataString(parameters[keys[i]]) + "&";
			    }

				url = url.Substring(0, url.Length - 1);
			}

			return url;
		}
		
		/// <summary>
		/// A colon-joined string that AsyncCall adds as a header whenever it is non-empty.
		/// </summary>
		private string BuildUserAgentString()
		{
			return Settings.AppId + ":" + Settings.AppVersion + ":" + Settings.AppName + ":" + Settings.Platform;
		}

		#endregion

		#region Async Request Methods

		/// <summary>
		/// Builds the headers for one signed request: app id, Unix timestamp, optional session
		/// token, an HMAC-SHA256 signature, the method override and a JSON content type.
		/// </summary>
		private Dictionary<string, string> BuildRequestSignatureHeaders(string relativeUrl, string method, string sessionId)
		{
			var headers = new Dictionary<string, string>();

			// Seconds since the Unix epoch in UTC, cut to an int. The same value goes into the
			// header and appears twice in the signing string.
			System.TimeSpan diff = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			//diff.TotalSeconds is inaccurate to some degree
			//http://stackoverflow.com/questions/7966559/how-to-get-the-unix-timestamp-in-c-sharp
			int timestamp = (int)diff.TotalSeconds; 
			string app_id_line = "x-chaos-app-id:" + Settings.AppId;
			string time_line = "x-chaos-timestamp:" + timestamp;

			headers.Add("x-chaos-app-id", Settings.AppId.ToString());
			headers.Add("x-chaos-timestamp", timestamp.ToString());

			// A non-empty sessionId argument wins over the SessionId property. When neither is
			// present, no token header is sent and the token line is left out of the signature.
			string session_id_line = string.Empty;
			if (!string.IsNullOrEmpty(sessionId))
			{
				session_id_line = "x-chaos-token:" + sessionId;
				headers.Add("x-chaos-token", sessionId);
			}
			else if (this.SessionId != null)
			{
				session_id_line = "x-chaos-token:" + this.SessionId;
				headers.Add("x-chaos-token", this.SessionId);
			}

			// Include headers in secret signing
			string signing_str = method + "\n" + timestamp + "\n" + app_id_line + "\n" + time_line + "\n";
			if (!String.IsNullOrEmpty(session_id_line)) 
			{
				signing_str = signing_str + session_id_line + "\n";
			}
			// The signed text is the method, the timestamp, the app id line, the timestamp line
			// and the token line if there is one, each followed by a newline, and then the
			// slash-prefixed path with its query string.
			signing_str = signing_str + relativeUrl;
			byte[] signing_str_arr = _charEncoding.GetBytes(signing_str);
			byte[] secret_id_arr   = _charEncoding.GetBytes(Settings.SecretId);
			// The HMAC key is the UTF-8 bytes of SecretId. The base64 hash follows AccessId and a
			// colon in the Authorization header.
			var hmacsha256         = new HMACSHA256(secret_id_arr);
			byte[] hash            = hmacsha256.ComputeHash(signing_str_arr);
			string signed_base64   = Convert.ToBase64String(hash);
			headers.Add("Authorization", "CHAOS " + Settings.AccessId + ":" + signed_base64);
			// Carries the intended verb, because every signed request is sent with a body.
			headers.Add ("x-http-method-override", method);
			headers.Add ("Content-type", "application/json");

			return headers;
		}

		#endregion

		#region Support Classes

		/// <summary>
		/// The envelope the serializer fills from each signed response body. Payload is the typed
		/// result, and ServerTimestamp and Messages are passed on by ProcessCallbacks.
		/// </summary>
		internal class APIResponse<TPayload> where TPayload : class
		{
			public bool Success;
			public UnixTimestamp ServerTimestamp = null;
			public TPayload Payload;
			public TServerMessage[] Messages;
			/// <summary>
			/// 200 remains unless the body supplies a status. ProcessRequest copies this value into
			/// the error's StatusCode only for failed requests.
			/// </summary>
			public int StatusCode = 200;
		}

		/// <summary>
		/// The payload shape read from a failed response; its Error text becomes the APIError
		/// message.
		/// </summary>
		internal class ErrorMessage
		{
			public string Error;
		}

		/// <summary>
		/// State of one request. The Begin coroutine fills Error, Messages and ServerTimestamp and
		/// then sets IsComplete, after which ProcessCallbacks calls DoCallback once and that sets
		/// IsHandled.
		/// </summary>
		internal abstract class AsyncCall
		{
			protected ISerializer _serializer;
			/// <summary>
			/// Set in Go and reset in GetResponseObject, so each logged time covers either the
			/// request or the deserialization on its own.
			/// </summary>
			protected DateTime _startTime;

			protected int _timeout;

			public string Method
			{
				get;
				protected set;
			}

			public TServerMessage[] Messages
			{
				get;
				protected set;
			}

			public DateTime ServerTimestamp
			{
				get;
				protected set;
			}

			public Dictionary<string, string> Headers
			{
				get;
				protected set;
			}

			public Action<APIError> ErrorCallback;

			public Action<APIError> GlobalErrorCallback;

			public bool HasError
			{
				get { return Error != null; }
			}

			public APIError Error 
			{
				get; 
				protected set;
			}

			#region Public Methods

			/// <summary>
			/// headers must be a mutable dictionary, because the user agent is added to it in
			/// place.
			/// </summary>
			public AsyncCall(ISerializer serializer, string url, string method, Dictionary<string, string> headers, string userAgent, int timeout)
			{
				_serializer = serializer;
				this.Url = url;
				this.Method = method;
				this.Headers = headers;
				if (!string.IsNullOrEmpty(userAgent))
				{
					this.Headers.Add("x-chaos-user-agent", userAgent);
				}

				_timeout = timeout;

			}

			protected abstract void DoCallbackInternal();

			// Invokes the callback method if it exists or handles the error if one is present
			// Also handle any messages that come back

			public virtual IEnumerator Go()
			{
				// Records the start time that GetResponseJson logs against, then returns the
				// subclass's Begin enumerator for StartCoroutine.
				_startTime = System.DateTime.Now;
				return this.Begin();
			}

			public virtual void DoCallback()
			{

				// IsHandled is set before any callback runs, so Done is already true, and the call
				// is already off the queue, even if a callback throws.
				this.IsHandled = true;

				if (this.Error == null)
				{
					this.DoCallbackInternal();
				}
				else
				{
					this.HandleErrorInternal();
				}
			}

			#endregion

			#region Private Methods
			protected void HandleErrorInternal()
			{
				// Logs the numeric and named status, the message and the URL, then notifies the
				// global callback before this request's own.
				Logger.LogError(string.Format("API ERROR: {0} {1}\nError={2}\nUrl={3}", (int)this.Error.StatusCode, this.Error.StatusCode, this.Error.Message, this.Error.Url));

				// Global error callback (OnCallFailed)
				if (GlobalErrorCallback != null)
				{
					GlobalErrorCallback(this.Error);
				}

				// Call this request's error callback, if it exists.
				if (ErrorCallback != null)
				{
					ErrorCallback(this.Error);
				}

			}

			protected virtual string GetResponseJson(WWW www)
			{
				string result = www.text;
				DateTime end = DateTime.Now;
				int delta = (int)end.Subtract(_startTime).TotalMilliseconds;
				Logger.Log(string.Format("\r\n{0} {1} {2}ms\r\n\r\n{3}", Method, www.url, delta, result));
				return result;
			}

			protected T GetResponseObject<T>(string json) where T : class, new()
			{
				_startTime = System.DateTime.Now;
				// A null or empty json gives null without calling the serializer.
				T result = !String.IsNullOrEmpty(json) ? _serializer.DeserializeFromText<T>(json) : null;
				int delta = (int)DateTime.Now.Subtract(_startTime).TotalMilliseconds;
				Logger.Log(string.Format("\r\nDeserialize {0} {1}ms", typeof(T).Name, delta));
				return result;
			}

			protected abstract IEnumerator Begin();

			#endregion

			#region Properties

			/// <summary>
			/// Begin sets this only as its last step, after Error or the payload has been filled
			/// in.
			/// </summary>
			public bool IsComplete 
			{
				get; 
				protected set;
			}

			public bool IsHandled 
			{
				get;
                private set;
			}

			// Done indicates the request is complete (either success or failure) AND that its callback has been invoked.
			// The client received the response
			public bool Done
			{
				get { return IsHandled; }
			}
			
			public string Url
			{
				get; private set;
			}

			#endregion

			/// <summary>
			/// Per-frame marker, used only by ProcessCallbacks to stop after one pass over the
			/// queue.
			/// </summary>
			public bool Touched
			{
				get;
				set;
			}

		}


		/// <summary>
		/// Adds a typed payload, the success callbacks and the response parsing shared by signed
		/// calls, and exposes the result through IAsyncAPICall.
		/// </summary>
		internal abstract class AsyncCall<TPayload> : AsyncCall, IAsyncOp, IAsyncAPICall<TPayload> where TPayload : class
		{
			protected TPayload _payload;

			#region Properties

			internal Action<TPayload> Callback
			{
				get;
				set;
			}

			/// <summary>
			/// Runs before Callback on success, with the same payload.
			/// </summary>
			internal Action<TPayload> InternalCallback
			{
				get;
				set;
			}

			#endregion

			#region Public Methods

			public AsyncCall(ISerializer serializer, string url, string method, Dictionary<string, string> headers, string userAgent, int timeout) : base(serializer, url, method, headers, userAgent, timeout)
			{
			}

			/// <summary>
			/// Records a RequestTimeout error whose message includes the timeout in seconds. The
			/// request's partial data is never read.
			/// </summary>
			protected void ProcessTimeout(WWW request)
			{
				this.Error = new APIError(Url);
				this.Error.Message = "Timeout (" + _timeout + ")";
				this.Error.StatusCode = HttpStatusCode.RequestTimeout;
			}

			/// <summary>
			/// On success the body becomes an APIResponse&lt;TPayload&gt;, and an empty body leaves
			/// payload and messages null with no error. On failure a body, if present, is read as
			/// an error envelope for the message and StatusCode; otherwise the WWW error text is
			/// used and the status stays Unused.
			/// </summary>
			protected void ProcessRequest(WWW request)
			{
				this.Error = null;
				
				string json = this.GetResponseJson(request);

				if (String.IsNullOrEmpty(request.error))
				{
					var response = this.GetResponseObject<APIResponse<TPayload>>(json);
					this._payload = response != null ? response.Payload : null;
					this.Messages = response != null ? response.Messages : null;
					// MinValue tells ProcessCallbacks that the response carried no server time.
					this.ServerTimestamp = (response != null && response.ServerTimestamp != null) ? response.ServerTimestamp.DateTime : DateTime.MinValue;
					
				}
				else
				{
					this.Error = new APIError(this.Url);

					if (String.IsNullOrEmpty(json))
					{
						this.Error.Message = request.error;
					}
					else
					{
						var response = this.GetResponseObject<APIResponse<ErrorMessage>>(json);
						this.Error.Message = (response != null && response.Payload != null) ? response.Payload.Error : request.error;
						if (response != null)
						{
							this.Error.StatusCode = (HttpStatusCode)response.StatusCode;
						}
					}
				}
			}

			#endregion

			#region Private Methods

			/// <summary>
			/// Both callbacks get the payload even when it is null.
			/// </summary>
			protected override void DoCallbackInternal()
			{
				// Call the internal (presentation layer) callback
				if (this.InternalCallback != null)
				{
					this.InternalCallback(this._payload);
				}

				// Call the application (event listener) callback
				if (this.Callback != null)
				{
					this.Callback(this._payload);
				}

			}

			#endregion

			#region IAsyncAPICall

			public bool HasResponse
			{
				// True only when a non-null payload arrived.
				get { return !EqualityComparer<TPayload>.Default.Equals(_payload, default(TPayload)); }
			}

			public TPayload Response
			{
				get
				{
					// After a failure, reading Response throws APIException carrying the error
					// instead of returning null.
					if (this.Error != null)
					{
						throw new APIException(this.Error);
					}

					return _payload;
				}
			}

			bool IAsyncAPICall<TPayload>.HasError
			{
				get { return this.HasError; }
			}

			APIError IAsyncAPICall<TPayload>.Error
			{
				get { return this.Error; }
			}

			bool IAsyncOp.Done
			{
				get { return this.Done; }
			}

			#endregion

		}

		/// <summary>
		/// Fetches a data file with a plain GET and accepts it only if the MD5 of its text matches
		/// the hash in its file name, handing the raw text on as JsonData.
		/// </summary>
		internal class DownloadCall : AsyncCall<JsonData>
		{
			internal string Md5Hash;

			public DownloadCall(ISerializer serializer, string url, string method, Action<JsonData> callback, Action<APIError> errorCallback, int timeout) : base(serializer, url, method, new Dictionary<string, string>(), null, timeout)
			{
				this.Callback = callback;
				this.ErrorCallback = errorCallback;

				// The hash is the text between the last two dots, so "levels.3f2a.json" gives
				// "3f2a". A URL with one dot gives everything before that dot, and a URL with no
				// dot makes Substring throw.
				int p = url.LastIndexOf('.');
				string url2 = url.Substring(0, p);
				int q = url2.LastIndexOf('.');
				this.Md5Hash = url.Substring(q + 1, (p - q - 1));
	
			}

		    protected override IEnumerator Begin()
			{
				using (var www = new WWW(this.Url))
				{
					// A non-positive timeout falls back to DEFAULT_TIMEOUT. The loop yields one
					// frame at a time until WWW finishes or the deadline passes.
					DateTime deadline = DateTime.UtcNow.AddSeconds(_timeout <= 0 ? DEFAULT_TIMEOUT : _timeout);
					while (!www.isDone && DateTime.UtcNow < deadline)
					{
						yield return null;
					}
					Logger.Log(string.Format("\r\nHTTP {0} {1}", Method, Url));

					if (www.isDone)
					{
						this.ProcessDownloadRequest(www);
					}
					else
					{
						this.ProcessTimeout(www);
					}
				}

				// Set after the using block, so the results were read before WWW was disposed.
				IsComplete = true;
			}

			/// <summary>
			/// An empty body or a checksum mismatch also becomes an error, so a successful download
			/// always has a verified, non-empty payload.
			/// </summary>
			protected void ProcessDownloadRequest(WWW request)
			{
				this.Error = null;

				if (String.IsNullOrEmpty(request.error))
				{
					string json = this.GetResponseJson(request);
					if (!String.IsNullOrEmpty(json))
					{
						if (!this.ValidateChecksum(json))
						{
							this.Error = new APIError(this.Url);
							this.Error.Message = "Checksum mismatch";
						}
                        else
                        {

						    _payload = new JsonData(json);
                        }
					}
					else 
					{
						this.Error = new APIError(this.Url);
						this.Error.Message = "Response was empty";
					}
				}
				else
				{
					Logger.Log("Error: " + request.error + "\n" + request.text);
					string errorText = request.error;
					this.Error = new APIError(this.Url);
					this.Error.Message = errorText;

					// The status is parsed from the text before the first colon, so "404: Not
					// Found" gives 404. If that text is not a number, StatusCode stays Unused.
					if (errorText.Contains(":"))
					{
						string statusString = errorText.Split(':')[0];
						int status = 0;
						if (int.TryParse(statusString, out status))
						{
							this.Error.StatusCode = (System.Net.HttpStatusCode)status;
						}
					}
				}
			}

			/// <summary>
			/// Hashes the UTF-8 text with MD5 into lowercase hex without dashes and compares it
			/// exactly, so the hash in the URL must be lowercase.
			/// </summary>
			protected bool ValidateChecksum(string json)
			{
				MD5 md5Hash = MD5.Create();
				// Byte array representation of source string

				json = BitConverter.ToString(md5Hash.ComputeHash(_charEncoding.GetBytes(json))).Replace("-", String.Empty).ToLower();

				return json == Md5Hash;
			}
		}

		/// <summary>
		/// Sends one signed request, waits up to its deadline and parses the envelope with
		/// ProcessRequest.
		/// </summary>
		internal class GetCall<T> : AsyncCall<T> where T : class
		{
			public GetCall(ISerializer serializer, string url, string method, Dictionary<string, string> headers, string userAgent, Action<T> callback, int timeout)
				: base(serializer, url, method, headers, userAgent, timeout)
			{
				this.Callback = callback;

			}

			protected override IEnumerator Begin()
			{
				// Supplying a body makes WWW send a POST, so the GET verb reaches the server only
				// through the signed method-override header.
				var postData = "{}";

				using (WWW www = new WWW(this.Url, _charEncoding.GetBytes(postData), this.Headers))
				{
					Logger.Log(string.Format("\r\nHTTP {0} {1}", Method, Url));

					DateTime start = DateTime.UtcNow;
					DateTime deadline = start.AddSeconds(_timeout <= 0 ? DEFAULT_TIMEOUT : _timeout);

					while (!www.isDone && DateTime.UtcNow < deadline)
					{
						yield return null;
					}
					if (www.isDone && _timeout > 0)
					{
						// WWW completed normally
						this.ProcessRequest(www);
					}
					else
					{
						this.ProcessTimeout(www);
					}
				}

				IsComplete = true;
			}

		}

		/// <summary>
		/// Same send-and-wait flow as GetCall, with DELETE carried in the signed override header.
		/// </summary>
		internal class DeleteCall<T> : AsyncCall<T> where T : class
		{
			public DeleteCall(ISerializer serializer, string url, string method, Dictionary<string, string> headers, string userAgent, Action<T> callback, int timeout)
				: base(serializer, url, method, headers, userAgent, timeout)
			{
				this.Callback = callback;
			}

			protected override IEnumerator Begin()
			{
				var postData = "{}";

				using (WWW www = new WWW(this.Url, _charEncoding.GetBytes(postData), this.Headers))
				{
					Logger.Log(string.Format("\r\nHTTP {0} {1}", Method, Url));

					DateTime start = DateTime.UtcNow;
					DateTime deadline = start.AddSeconds(_timeout <= 0 ? DEFAULT_TIMEOUT : _timeout);

					while (!www.isDone && DateTime.UtcNow < deadline)
					{
						yield return null;
					}
					if (www.isDone && _timeout > 0)
					{
						// WWW completed normally
						this.ProcessRequest(www);
					}
					else
					{
						this.ProcessTimeout(www);
					}
				}

				IsComplete = true;
			}

		}

		/// <summary>
		/// Sends the pre-serialized body from UploadObject and logs it in full along with the
		/// method and URL.
		/// </summary>
		internal class UploadCall<T> : AsyncCall<T> where T : class
		{
			private string _data;
			public UploadCall(ISerializer serializer, string url, string method, Dictionary<string, string> headers, string userAgent, string data, Action<T> callback, int timeout)
				: base(serializer, url, method, headers, userAgent, timeout)
			{
				this.Callback = callback;
				_data = data;
			}

			protected override IEnumerator Begin()
			{
				var postData = _data;
				using (WWW www = new WWW(this.Url, _charEncoding.GetBytes(postData), this.Headers))
				{
					Logger.Log(string.Format("HTTP {0} {1}\n{2}", Method, Url, postData));

					DateTime start = DateTime.UtcNow;
					DateTime deadline = start.AddSeconds(_timeout <= 0 ? DEFAULT_TIMEOUT : _timeout);

					while (!www.isDone && DateTime.UtcNow < deadline)
					{
						yield return null;
					}
					if (www.isDone && _timeout > 0)
					{
						// WWW completed normally
						this.ProcessRequest(www);
					}
					else
					{
						this.ProcessTimeout(www);
					}
				}

				IsComplete = true;
			}

        }
		#endregion

	}

	/// <summary>
	/// Ready-made result for code that consumes IAsyncAPICall without a server. It holds either a
	/// payload or an error and always reports Done.
	/// </summary>
	public class TestAsyncAPICall<TPayload> : IAsyncOp, IAsyncAPICall<TPayload> where TPayload : class
	{
		public TestAsyncAPICall(TPayload payload)
		{
			this.Response = payload;
		}

		public TestAsyncAPICall(APIError error)
		{
			this.Error = error;
		}

		public bool HasResponse
		{
			get { return !EqualityComparer<TPayload>.Default.Equals(Response, default(TPayload)); }
		}

		public bool HasError
		{
			get { return this.Error != null; }
		}

		public APIError Error
		{
			get;
			protected set;
		}

		public TPayload Response
		{
			get;
			protected set;
		}

		public bool Done
		{
			get
			{
				// Dummy - always return done
				return true;
			}
		}
	}

    /// <summary>
    /// Holds the raw JSON text of a download; Deserialize parses it on demand with whichever
    /// serializer is passed in.
    /// </summary>
    public class JsonData
    {
        [JsonConstructor]
        public JsonData(string value)
        {
            this.Value = value;
        }

        public string Value
        {
            get;
            private set;
        }

        public T Deserialize<T>(ISerializer serializer) where T : class, new()
        {
            return serializer.DeserializeFromText<T>(this.Value);
        }
    }

	/// <summary>
	/// Thrown by Response when the call failed, carrying that call's APIError.
	/// </summary>
	public class APIException : Exception
	{
		public APIException(APIError error)
		{
			this.Error = error;
		}

		public APIError Error
		{
			get;
			private set;
		}
	}

	public class APIError
	{
		public APIError()
		{
		}

		/// <summary>
		/// The status stays Unused until one is parsed from a response or a timeout is recorded.
		/// </summary>
		public APIError(string url)
		{
			this.Url = url;
			this.StatusCode = HttpStatusCode.Unused;
		}

		public string Url
		{
			get;
			internal set;
		}

		public HttpStatusCode StatusCode
		{
			get;
			internal set;
		}

		/// <summary>
		/// Maps to the "error" JSON field for both reading and writing.
		/// </summary>
		[JsonName("error", JsonNameAttribute.ReadWriteMode.ReadWrite)]
		public string Message
		{
			get;
			set;
		}

		public override string ToString()
		{
			return string.Format("APIError {0}\n\tStatusCode={1} {2}\n\tMessage={3}\n\t", Url, (int)StatusCode, StatusCode, this.Message);
		}
	}
}
