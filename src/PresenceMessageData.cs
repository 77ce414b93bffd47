/*
 * Defines plain payload classes for the presence and match messages: a heartbeat, a challenge
 * carrying a game type, accept and decline replies that share a challenge id, match-joined and
 * game-ready notices, and a game action with its match id. Every class has a public parameterless
 * constructor and settable properties. Every class except the heartbeat also has a constructor
 * that fills those properties.
 */
using System;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Events;

public class PlayerHeartbeatMessageData
{
    public PlayerHeartbeatMessageData()
    {
    }
}

public class ChallengeMessageData
{
    public ChallengeMessageData()
    {
    }

    public ChallengeMessageData(string challengeId, GameType gameType)
    {
        ChallengeId = challengeId;
        GameType = gameType;
    }

    public string ChallengeId { get; set; }
    public GameType GameType { get; set; }
}

/// <summary>
/// Abstract base, so only accept or decline replies are created; both carry the id of the challenge
/// they answer.
/// </summary>
public abstract class ChallengeResponseMessageData
{
    public ChallengeResponseMessageData()
    {
    }

    public ChallengeResponseMessageData(string challengeId)
    {
        ChallengeId = challengeId;
    }

    public string ChallengeId { get; set; }
}

public class ChallengeAcceptMessageData : ChallengeResponseMessageData
{
    public ChallengeAcceptMessageData()
    {
    }

    /// <summary>
    /// Besides the challenge id, an accepted challenge carries the id of the match the players are
    /// placed in.
    /// </summary>
    public ChallengeAcceptMessageData(string challengeId, string matchId)
        : base(challengeId)
    {
        MatchId = matchId;
    }

    public string MatchId { get; set; }
}

public class ChallengeDeclineMessageData : ChallengeResponseMessageData
{
    public ChallengeDeclineMessageData()
    {
    }

    public ChallengeDeclineMessageData(string challengeId)
        : base (challengeId)
    {
    }
}

public class MatchJoinedMessageData
{
    public MatchJoinedMessageData()
    {
    }

    public MatchJoinedMessageData(string matchId)
    {
        MatchId = matchId;
    }

    public string MatchId { get; set; }
}

public class GameReadyMessageData
{
    public GameReadyMessageData()
    {
    }

    public GameReadyMessageData(string matchId)
    {
        MatchId = matchId;
    }

    public string MatchId { get; set; }
}

public class GameActionMessageData
{
    public GameActionMessageData()
    {
    }

    /// <summary>
    /// Pairs the action with its match id, so a receiver can tell which match the action belongs
    /// to.
    /// </summary>
    public GameActionMessageData(string matchId, NBAPlayerAction action)
    {
        MatchId = matchId;
        Action = action;
    }

    public string MatchId { get; set; }
    public NBAPlayerAction Action { get; set; }
}
