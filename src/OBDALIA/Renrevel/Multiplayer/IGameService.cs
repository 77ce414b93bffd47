/*
 * Game service layer returning IAsyncOp values that hold the game, its data or its actions
 * directly. Actions can be added one at a time or as an array.
 */
using OBDALIA.Utils;

namespace OBDALIA.Renrevel.Multiplayer
{
    public interface IGameService<TGame, TData, TAction> where TGame : BaseGame<TGame, TData, TAction>
        where TData : new()
        where TAction : new()
    {
        IAsyncOp<TGame> GetGame(string id);
        IAsyncOp<TData> GetGameData(string id);
        /// <summary>
        /// index defaults to 0 when omitted.
        /// </summary>
        IAsyncOp<TAction[]> GetGameActions(string id, int index = 0);
        IAsyncOp<TGame> UpdateGameStatus(string id, GameStatus status);
        IAsyncOp<TGame> UpdateGameData(string id, TData data);
        IAsyncOp<TGame> AddGameAction(string id, TAction action);
        IAsyncOp<TGame> AddGameActions(string id, TAction[] actions);
    }
}
