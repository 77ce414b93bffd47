using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

/// <summary>
/// Tutorial tracker for skipping the tutorial: every step counts as seen, except the starter pack,
/// which the account still gets and records.
/// </summary>
public class BypassedTutorialTracker : TutorialTracker, ITutorialTracker
{
    public new bool HasSeenStep(string step, bool orCompletedTutorial = false)
    {
        return true;
    }

    public new bool HasCompletedTutorial()
    {
        return true;
    }

    public new bool HasSeenPlaybookPhase()
    {
        return true;
    }

    public new bool HasSeenTeamPhase()
    {
        return true;
    }

    public new bool ShowStoreDialogReminder()
    {
        return false;
    }

    public new bool HasSeenFreeTeamChange()
    {
        return true;
    }
}
