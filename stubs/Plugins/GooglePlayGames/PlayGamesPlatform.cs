// Stand-in for the Google Play Games plug-in: there is no sign-in service, so authentication fails and the user is empty.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public static bool DebugLogEnabled { get; set; }

		public ILocalUser localUser { get; } = new LocalUser();

		/// <summary>
		/// Always answers false at once without trying to sign in, where the real plug-in tries to
		/// sign the player in to Google Play Games and reports how that went.
		/// </summary>
		public void Authenticate(Action<bool> callback, bool silent = false)
		{
			Debug.Log("PlayGamesPlatform: no sign-in service; authentication failed");
			if (callback != null) callback(false);
		}

		public bool IsAuthenticated() { return false; }

		public string GetUserId() { return ""; }

		public string GetUserDisplayName() { return ""; }

		public string GetUserImageUrl() { return ""; }

		public void ShowAchievementsUI() { Debug.Log("PlayGamesPlatform: achievements UI needs a signed-in user"); }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("PlayGamesPlatform: achievement " + achievementID + " at " + progress + " not reported (not signed in)");
			if (callback != null) callback(false);
		}

		class LocalUser : ILocalUser
		{
			public IUserProfile[] friends { get { return new IUserProfile[0]; } }
			public string userName { get { return ""; } }
			public string id { get { return ""; } }
			public Texture2D image { get { return null; } }
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum ResponseStatus { }
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation { }

	public class TurnBasedMatch { }
}

namespace GooglePlayGames.BasicApi.Nearby
{
	public struct EndpointDetails { }
}

namespace GooglePlayGames.BasicApi.SavedGame { }

namespace GooglePlayGames.OurUtils { }

namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration { }
}

namespace Com.Google.Android.Gms.Common.Api
{
	public class Status { }
}
