using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

/// <summary>
/// Tutorial tracker for skipping the tutorial: every step counts as seen.
/// </summary>
public class BypassedTutorialTracker : BaseService, ITutorialTracker
{
    public bool HasSeenStep(string step, bool orCompletedTutorial = false)
    {
        return true;
    }

    public IAsyncOp<bool> MarkStepAsSeen(params string[] steps)
    {
        return new FailureOp<bool>(true);
    }

    public bool HasStarterPack()
    {
        return true;
    }

    public bool HasCompletedTutorial()
    {
        return true;
    }

    public bool HasSeenPlaybookPhase()
    {
        return true;
    }

    public bool HasSeenTeamPhase()
    {
        return true;
    }

    public bool ShowStoreDialogReminder()
    {
        return false;
    }

    public bool HasSeenFreeTeamChange()
    {
        return true;
    }
}
