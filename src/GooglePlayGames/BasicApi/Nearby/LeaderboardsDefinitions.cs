/*
 * Defines the initialization status outcomes and the ReportProgress delegate. The delegate takes
 * an id and a progress value and reports success through a bool callback.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi.Nearby;
using GooglePlayGames.OurUtils;
using System;
using UnityEngine;
using GPUG = OBDALIA.Renrevel.Util.GenericUtils;

namespace GooglePlayGames.BasicApi.Nearby
{
	public enum InitializationStatus
	{
		Success,
		VersionUpdateRequired,
		InternalError
	}
}

namespace GooglePlayGames
{
	internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
