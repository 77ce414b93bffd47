using System;
using OBDALIA.NBAEngine.Runtime;

public class PracticeGame : BaseLocalGame
{
    /// <summary>
    /// engineDirectives defaults to null, but Initialize reads AiDifficulty from it, so callers
    /// must pass a value.
    /// </summary>
    public static void Launch(string playbookId, string opposingTeamId, GameEngineDirectives engineDirectives = null)
    {
        PracticeGame game = BaseGameWrapper.InstantiateWrapperObject<PracticeGame>();
        game.Initialize(playbookId, opposingTeamId, engineDirectives);
        BaseGameWrapper.LaunchGameScene();
    }

    protected void Initialize(string playbookId, string opposingTeamId, GameEngineDirectives engineDirectives)
    {
        var playerOneGamePlayer = Match.CreateGamePlayer(playbookId);
        var playerTwoGamePlayer = CreateRandomDeckAI(opposingTeamId, engineDirectives.AiDifficulty, name: "AI");
        // Each practice game gets a new random id.
        Initialize(Guid.NewGuid().ToString(), playerOneGamePlayer, playerTwoGamePlayer, engineDirectives);
    }

    protected override string GameTypeString
    {
        get { return "practice"; }
    }
}
