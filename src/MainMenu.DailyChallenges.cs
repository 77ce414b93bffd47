using System.Collections;
using CoreExtensions;

public partial class MainMenu {

	/// <summary>
	/// Accepts each pending daily-challenge reward message and shows it in the challenge's
	/// game-end view, one view at a time.
	/// </summary>
	protected IEnumerator CheckPendingDailyChallengeRewards() {
		foreach (var pending in _dailyChallengeService.PendingRewards) {
			foreach (var message in pending.Value) {
				yield return this.WaitFor(_serverMessageInbox.AcceptMessage(message));
				var input = new DailyChallengeGameEndView.Input() { Challenge = pending.Key, RewardMessage = message };
				yield return DialogManager.Instance.Display<DailyChallengeGameEndView.Input, bool>(DialogManagerViews.DAILY_CHALLENGE_GAME_END_VIEW, input).DialogCoroutine;
			}
		}
	}
}
