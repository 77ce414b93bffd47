/*
 * Answers tutorial questions from the steps the account service has recorded, with each named
 * helper checking one fixed step. When every given step is already seen, MarkStepAsSeen returns a
 * FailureOp holding true and makes no call. Otherwise it runs a coroutine that sends the steps and
 * finally yields whether the call had no error.
 */
using System.Collections;
using System.Linq;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using CoreExtensions;

/// <summary>
/// Tutorial progress kept as completed steps in the account data. The tutorial ends with the
/// last pack-opening step.
/// </summary>
public class TutorialTracker : AuthenticatedBaseService<Account>, ITutorialTracker
{
    [ObjectRegistryDependency]
    protected IAccountService _accountService;

    public bool HasSeenStep(string step, bool orCompletedTutorial = false)
    {
        // orCompletedTutorial makes any step count once the final step is recorded. For example,
        // HasSeenStep("deck1", true) is true when "packs3" has been seen.
        return _accountService.CheckTutorialStep(step) || (orCompletedTutorial && HasCompletedTutorial());
    }

    public IAsyncOp<bool> MarkStepAsSeen(params string[] steps)
    {
        // All is true for an empty array, so a call with no steps also returns without contacting
        // the backend.
        if (steps.All(step => HasSeenStep(step)))
        {
            return new FailureOp<bool>(true);
        }
        return this.AsyncOp<bool>(Track(steps));
    }

    private IEnumerator Track(string[] steps)
    {
        var call = _accountService.TrackTutorialSteps(steps);
        yield return this.WaitFor(call);
        // The final yielded value is true only when the tracking call came back without an error.
        yield return !call.HasError;
    }

    public bool HasStarterPack()
    {
        return HasSeenStep("starter_pack");
    }

    public bool HasCompletedTutorial()
    {
        return HasSeenStep("packs3");
    }

    public bool HasSeenPlaybookPhase()
    {
        return HasSeenStep("deck2");
    }

    public bool HasSeenTeamPhase()
    {
        return HasSeenStep("deck1");
    }

    public bool ShowStoreDialogReminder()
    {
        return HasCompletedTutorial() && !HasSeenStep("store_reminder");
    }

    public bool HasSeenFreeTeamChange()
    {
        return HasSeenStep("free_team_change");
    }
}
