/*
 * Sets up a league challenge match against a random-deck AI whose difficulty comes from the
 * challenge's team configuration. Launch copies that difficulty into fresh engine directives,
 * which Initialize then reads for the AI. The challenge id is kept so the game-completed tracking
 * event can carry it.
 */
using System;
using System.Collections.Generic;
using OBDALIA.NBAEngine.Runtime;

public class LeagueChallengeGame : BaseLocalGame
{
    protected string _challengeId;

    public static void Launch(string challengeId, string playbookId, LeagueChallenge.Schedule.TeamConfiguration teamConfiguration)
    {
        LeagueChallengeGame game = BaseGameWrapper.InstantiateWrapperObject<LeagueChallengeGame>();
        GameEngineDirectives engineDirectives = new GameEngineDirectives();
        engineDirectives.AiDifficulty = teamConfiguration.Difficulty;
        game.Initialize(challengeId, playbookId, teamConfiguration.Abbreviation, engineDirectives);
        BaseGameWrapper.LaunchGameScene();
    }

    protected void Initialize(string challengeId, string playbookId, string opponentTeamId, GameEngineDirectives engineDirectives)
    {
        _challengeId = challengeId;
        var playerOneGamePlayer = Match.CreateGamePlayer(playbookId);
        var playerTwoGamePlayer = CreateRandomDeckAI(opponentTeamId, engineDirectives.AiDifficulty, name: "AI");
        Initialize(Guid.NewGuid().ToString(), playerOneGamePlayer, playerTwoGamePlayer, engineDirectives);
    }

    protected override void ExitGame()
    {
        // Set before the base exit so the main menu opens on the league challenge screen.
        MainMenu.StartingView = MainMenu.ViewType.LEAGUE_CHALLENGE;
        base.ExitGame();
    }

    protected override string GameTypeString
    {
        get { return "league_challenge"; }
    }

    protected override void UpdateTrackGameCompletedProperties(Dictionary<string, object> props)
    {
        base.UpdateTrackGameCompletedProperties(props);
        // Set after the base properties are filled, so it overwrites any league_id the base added.
        props["league_id"] = _challengeId;
    }
}
