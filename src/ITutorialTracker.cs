/*
 * Tracks which tutorial steps the player has seen and marks steps as seen asynchronously. It also
 * answers tutorial-progress and store-reminder checks.
 */
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

public interface ITutorialTracker : IObjectRegistryClient, IService
{
    bool HasSeenStep(string step, bool orCompletedTutorial = false);
    IAsyncOp<bool> MarkStepAsSeen(params string[] steps);

    bool HasStarterPack();
    bool HasCompletedTutorial();
    bool HasSeenPlaybookPhase();
    bool HasSeenTeamPhase();

    bool ShowStoreDialogReminder();
    bool HasSeenFreeTeamChange();
}
