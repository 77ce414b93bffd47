/*
 * Shows the account-conflict popup for a social provider and exposes the popup's bool answer as an
 * asynchronous routine: HandleConflict wraps the DisplayPopup coroutine, which opens the popup
 * through PopupManager and waits on it.
 */
using System.Collections;
using UnityEngine;

/**-----------------------------------------------------------------*/ /**
* AccountConflictHandler is a specialized dialog manager that handles
* the failure to set in a new linked account.
*------------------------------------------------------------------*/
public class AccountConflictHandler : MonoBehaviour, IAccountConflictHandler
{
	public void Awake()
	{
	}

	#region IAccountConflictHandler
	public IAsyncRoutine<bool> HandleConflict(OBDALIA.Social.INetworkProvider provider)
	{
		return new AsyncRoutine<bool>(DisplayPopup(provider.ProviderType));
	}
	#endregion
	protected IEnumerator DisplayPopup(OBDALIA.Renrevel.Account.ProviderType providerType)
	{
		AccountConflictPopupData popupData = new AccountConflictPopupData(providerType);
		ViewTracker<AccountConflictPopupData, bool> tracker = PopupManager.Instance.Display<AccountConflictPopupData, bool>(
			PopupManagerViews.ACCOUNT_CONFLICT_POPUP, popupData);

		// The output is yielded only after the dialog's coroutine completes, so the answer
		// reflects the finished popup.
		yield return tracker.DialogCoroutine;
		yield return tracker.DialogOutput;
	}
}
