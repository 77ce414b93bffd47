/*
 * Declares the result and callback contracts for asynchronous calls, plus the
 * client-implementation and token-client interfaces. Each Result returns a Status, and
 * ResultCallback receives results in onResult. IClientImpl builds the token client and the
 * platform configuration.
 */
using Com.Google.Android.Gms.Common.Api;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi.Nearby;
using GooglePlayGames.Native;
using GooglePlayGames.Native.PInvoke;
using System;
using UnityEngine;

namespace Com.Google.Android.Gms.Common.Api
{
	public interface Result
	{
		Status getStatus();
	}

	public interface ResultCallback<R> where R : Result
	{
		void onResult(R result);
	}
}

namespace GooglePlayGames
{
	internal interface IClientImpl
	{
		TokenClient CreateTokenClient(bool reset);

		PlatformConfiguration CreatePlatformConfiguration();
	}
}

namespace GooglePlayGames
{
	internal interface TokenClient
	{
		string GetEmail();

		string GetAccessToken();

		/// <summary>
		/// The ID token comes back through idTokenCallback rather than as a return value, so
		/// callers must not expect it synchronously.
		/// </summary>
		void GetIdToken(string serverClientId, Action<string> idTokenCallback);

		void SetRationale(string rationale);
	}
}
