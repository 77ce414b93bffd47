// Stand-in for the Facebook SDK: it signs in, with no real authentication, the user that facebook.json in the player's data folder sets
// ({"id", "name", "email", "picture" (a URL), "friends": [{"id", "name", "picture"}]}) and answers the Graph calls from it; without that file
// it signs nobody in and log-ins and Graph calls answer with an error. Events are logged.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		const string NoSignIn = "Facebook sign-in is not available: no facebook.json in the data folder";

		public static bool IsInitialized { get; private set; }

		/// <summary>Whether the data folder's user is signed in (a token of another folder's user doesn't count).</summary>
		public static bool IsLoggedIn { get { return SignedIn(User); } }

		static bool SignedIn(JObject user)
		{
			return AccessToken.CurrentAccessToken != null && user != null && (string)user["id"] == AccessToken.CurrentAccessToken.UserId;
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			Debug.Log("Facebook: initialized");
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() { Debug.Log("Facebook: app activated"); }

		/// <summary>The user that facebook.json in the data folder sets, read anew at each call; null without it.</summary>
		static JObject User
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "facebook.json");
				return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		/// <summary>Grants the asked permissions, beside those granted before, to the user the data folder sets.</summary>
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var user = User;
			if (user == null) { if (callback != null) callback(new Result(NoSignIn)); return; }
			var granted = (SignedIn(user) ? AccessToken.CurrentAccessToken.Permissions : new string[0]).Union(permissions ?? new string[0]).ToList();
			AccessToken.CurrentAccessToken = new AccessToken { TokenString = "token-" + user["id"], UserId = (string)user["id"], Permissions = granted };
			Debug.Log("Facebook: signed in " + user["name"] + " (" + user["id"] + ")");
			if (callback != null) callback(new Result(new JObject { ["access_token"] = AccessToken.CurrentAccessToken.TokenString, ["user_id"] = (string)user["id"] }));
		}

		/// <summary>GET /me?fields=... (id, first_name, picture, email and friends, as asked) and POST /me/achievements, for the signed-in user.</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			var user = User;
			if (!SignedIn(user))
			{
				if (callback != null) callback(new Result("not logged in: " + method + " " + query));
				return;
			}
			if (method == HttpMethod.POST && query == "/me/achievements")
			{
				if (callback != null) callback(new Result(new JObject { ["success"] = true }));
				return;
			}
			if (method != HttpMethod.GET || !query.StartsWith("/me?fields="))
			{
				if (callback != null) callback(new Result("unknown Graph call: " + method + " " + query));
				return;
			}
			var fields = query.Substring("/me?fields=".Length);
			var me = new JObject { ["id"] = user["id"], ["first_name"] = ((string)user["name"] ?? "").Split(' ')[0] };
			if (fields.Contains("picture") && user["picture"] != null) me["picture"] = Picture(user["picture"]);
			if (fields.Contains("email") && user["email"] != null) me["email"] = user["email"];
			if (fields.Contains("friends"))
				me["friends"] = new JObject { ["data"] = new JArray((user["friends"] ?? new JArray()).Select(f =>
				{
					var friend = new JObject { ["id"] = f["id"], ["name"] = f["name"] };
					if (f["picture"] != null) friend["picture"] = Picture(f["picture"]);
					return friend;
				})) };
			if (callback != null) callback(new Result(me));
		}

		static JObject Picture(JToken url) { return new JObject { ["data"] = new JObject { ["url"] = url } }; }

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

		/// <summary>A cancelled result carrying an error, or a result carrying the answer's JSON, its objects as dictionaries and its arrays as lists.</summary>
		class Result : ILoginResult, IGraphResult
		{
			public Result(string error) { Error = error; Cancelled = true; }

			public Result(JObject answer)
			{
				RawResult = answer.ToString(Formatting.None);
				ResultDictionary = (Dictionary<string, object>)Plain(answer);
				AccessToken = AccessToken.CurrentAccessToken;
			}

			static object Plain(JToken token)
			{
				if (token is JObject o) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				if (token is JArray a) return a.Select(Plain).ToList();
				return ((JValue)token).Value;
			}

			public string Error { get; private set; }
			public IDictionary<string, object> ResultDictionary { get; private set; }
			public string RawResult { get; private set; }
			public bool Cancelled { get; private set; }
			public AccessToken AccessToken { get; private set; }
			public IList<object> ResultList { get { return null; } }
			public Texture2D Texture { get { return null; } }
		}
	}

	public class AccessToken
	{
		/// <summary>Null while nobody is signed in.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
	}

	internal interface IFacebookCallbackHandler { }
}
