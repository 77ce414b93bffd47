using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;

/// <summary>
/// The player's moves, each sent to the processor as an engine action.
/// </summary>
public abstract partial class GameController<TGameProcessor>
{
    /// <summary>
    /// Ends this player's part in the current phase, once per phase; false when already done.
    /// </summary>
    public virtual bool FinalizeTurn()
    {
        var phaseId = StateHandler.Instance.CurrentPhaseId;
        if (_finalizedPhases.Contains(phaseId))
            return false;

        _finalizedPhases.Add(phaseId);
        _processor.DoAction(_processor.CreateAction<EndTurn>(Player.Id));
        return true;
    }

    public virtual void PlayCard(RActionCardInstance actionCard)
    {
        var action = _processor.CreateAction<PlayActionCard>(Player.Id);
        action.RActionCardInstanceId = actionCard.Id;
        _processor.DoAction(action);
    }

    public void SelectDefensiveStrategy(DefensiveStrategy strategy)
    {
        var action = _processor.CreateAction<DefenseChoseStrategy>(Player.Id);
        action.StrategyId = strategy == DefensiveStrategy.Zone ? DefenseChoseStrategy.ZONE : DefenseChoseStrategy.MAN_TO_MAN;
        _processor.DoAction(action);
    }

    public void ShotAttempt(MeterHit hit)
    {
        var action = _processor.CreateAction<AttemptShot>(Player.Id);
        action.Hit = hit;
        _processor.DoAction(action);
    }

    public void BlockAttempt(MeterHit hit)
    {
        var action = _processor.CreateAction<AttemptBlock>(Player.Id);
        action.Hit = hit;
        _processor.DoAction(action);
    }

    /// <summary>
    /// Gives the game to the opponent.
    /// </summary>
    public void Concede()
    {
        if (_isConceding)
            return;

        _isConceding = true;
        _processor.DoAction(_processor.CreateAction<PlayerConceded>(Player.Id));
    }
}
