/*
 * Sets up a practice match against a random-deck AI at the difficulty in the engine directives and
 * loads the game scene.
 */
using System;
using OBDALIA.NBAEngine.Runtime;

public class PracticeGame : BaseLocalGame
{
    /// <summary>
    /// A null engineDirectives is replaced by the defaults, since Initialize reads AiDifficulty
    /// from it.
    /// </summary>
    public static void Launch(string playbookId, string opposingTeamId, GameEngineDirectives engineDirectives = null)
    {
        if (engineDirectives == null)
            engineDirectives = new GameEngineDirectives();
        PracticeGame game = BaseGameWrapper.InstantiateWrapperObject<PracticeGame>();
        game.Initialize(playbookId, opposingTeamId, engineDirectives);
        BaseGameWrapper.LaunchGameScene();
    }

    protected void Initialize(string playbookId, string opposingTeamId, GameEngineDirectives engineDirectives)
    {
        var playerOneGamePlayer = Match.CreateGamePlayer(playbookId);
        var playerTwoGamePlayer = CreateRandomDeckAI(opposingTeamId, engineDirectives.AiDifficulty, name: "AI");
        // Each call makes a fresh GUID string for the game id, so every practice game gets its own
        // id.
        Initialize(Guid.NewGuid().ToString(), playerOneGamePlayer, playerTwoGamePlayer, engineDirectives);
    }

    protected override string GameTypeString
    {
        get { return "practice"; }
    }
}
