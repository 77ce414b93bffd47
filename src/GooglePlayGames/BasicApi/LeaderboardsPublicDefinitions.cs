/*
 * Defines the leaderboard collection, time span and start options, and the data source choice for
 * fetches. It also covers event visibility, the events client, and the nearby discovery and
 * message listener contracts. Delegates for received invitations and turn-based matches carry
 * auto-accept and auto-launch flags.
 */
using GooglePlayGames.BasicApi.Multiplayer;
using System;
using System.Collections.Generic;
using GPUCU = TC.CommonUtils;

namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Values start at 1, so a default-initialized LeaderboardCollection of 0 matches no named
	/// member.
	/// </summary>
	public enum LeaderboardCollection
	{
		Public = 1,
		Social = 2
	}

	public enum LeaderboardTimeSpan
	{
		Daily = 1,
		Weekly = 2,
		AllTime = 3
	}

	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly
	}

	public enum LeaderboardStart
	{
		TopScores = 1,
		/// <summary>
		/// PlayerCentered takes the value 2 because it follows TopScores = 1.
		/// </summary>
		PlayerCentered
	}

	public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}

namespace GooglePlayGames.BasicApi.Events
{
	public enum EventVisibility
	{
		Hidden = 1,
		Revealed
	}

	public interface IEventsClient
	{
		void FetchAllEvents(DataSource source, Action<ResponseStatus, List<IEvent>> callback);

		void FetchEvent(DataSource source, string eventId, Action<ResponseStatus, IEvent> callback);

		void IncrementEvent(string eventId, uint stepsToIncrement);
	}
}

namespace GooglePlayGames.BasicApi.Nearby
{
	public interface IDiscoveryListener
	{
		void OnEndpointFound(EndpointDetails discoveredEndpoint);

		void OnEndpointLost(string lostEndpointId);
	}

	public interface IMessageListener
	{
		void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);

		void OnRemoteEndpointDisconnected(string remoteEndpointId);
	}
}
