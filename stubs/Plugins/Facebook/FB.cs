// Stand-in for the Facebook SDK: it initializes but signs nobody in; log-ins and Graph calls answer with an error, events are logged.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		const string NoSignIn = "Facebook sign-in is not available";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			Debug.Log("Facebook: initialized; " + NoSignIn);
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() { Debug.Log("Facebook: app activated"); }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null) callback(new Result(NoSignIn));
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null) callback(new Result(NoSignIn));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback != null) callback(new Result("not logged in: " + method + " " + query));
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("Facebook: event " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + Describe(parameters));
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("Facebook: purchase " + logPurchase + " " + currency + Describe(parameters));
		}

		static string Describe(Dictionary<string, object> parameters)
		{
			var text = "";
			if (parameters != null)
				foreach (var p in parameters) text += " " + p.Key + "=" + p.Value;
			return text;
		}

		/// <summary>A cancelled result carrying an error.</summary>
		class Result : ILoginResult, IGraphResult
		{
			public Result(string error) { Error = error; }

			public string Error { get; private set; }
			public IDictionary<string, object> ResultDictionary { get { return null; } }
			public string RawResult { get { return null; } }
			public bool Cancelled { get { return true; } }
			public AccessToken AccessToken { get { return null; } }
			public IList<object> ResultList { get { return null; } }
			public Texture2D Texture { get { return null; } }
		}
	}

	public class AccessToken
	{
		/// <summary>Null: nobody is signed in.</summary>
		public static AccessToken CurrentAccessToken { get; private set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}

	internal interface IFacebookCallbackHandler { }
}
