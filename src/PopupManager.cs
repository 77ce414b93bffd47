/*
 * Declares the named popup views and the scene-wide PopupManager that shows them. Each
 * PopupManagerViews constant pairs the system name "PopupManager" with its identifier, and Display
 * accepts only these constants before calling the base class's DisplayInternal. Instance reuses a
 * manager found in the scene or instantiates one from a prefab. Unlike DialogManager's hooks, the
 * transition hooks here fade ClickBlocker's image in or out.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class PopupManagerViews : ViewEnum {

	public PopupManagerViews(string system, string value) : base(system, value) {
	}

	#region PopupManager Types
	/// <summary>
	/// AccountConflictHandler opens this popup with AccountConflictPopupData and reads a bool
	/// result.
	/// </summary>
	public static readonly PopupManagerViews ACCOUNT_CONFLICT_POPUP = new PopupManagerViews("PopupManager", "ACCOUNT_CONFLICT_POPUP");
	public static readonly PopupManagerViews AI_DIFFICULTY_VIEW = new PopupManagerViews("PopupManager", "AI_DIFFICULTY_VIEW");
	public static readonly PopupManagerViews ARENA_REWARDS_VIEW = new PopupManagerViews("PopupManager", "ARENA_REWARDS_VIEW");
	public static readonly PopupManagerViews CURRENCY_PURCHASE_VIEW = new PopupManagerViews("PopupManager", "CURRENCY_PURCHASE_VIEW");
	public static readonly PopupManagerViews FTUE_CARD_REWARDS = new PopupManagerViews("PopupManager", "FTUE_CARD_REWARDS");
	public static readonly PopupManagerViews GAME_MENU_VIEW = new PopupManagerViews("PopupManager", "GAME_MENU_VIEW");
	public static readonly PopupManagerViews GENERIC_POPUP = new PopupManagerViews("PopupManager", "GENERIC_POPUP");
	public static readonly PopupManagerViews GENERIC_SEARCH_POPUP = new PopupManagerViews("PopupManager", "GENERIC_SEARCH_POPUP");
	public static readonly PopupManagerViews MARKET_FULL_CARD_VIEW = new PopupManagerViews("PopupManager", "MARKET_FULL_CARD_VIEW");
	/// <summary>
	/// The system string "PopupManager" distinguishes this OPTIONS_VIEW from the DialogManagerViews
	/// constant with the same identifier.
	/// </summary>
	public static readonly PopupManagerViews OPTIONS_VIEW = new PopupManagerViews("PopupManager", "OPTIONS_VIEW");
	public static readonly PopupManagerViews PACK_OPENING_POPUP = new PopupManagerViews("PopupManager", "PACK_OPENING_POPUP");
	public static readonly PopupManagerViews PLAYBOOK_SELECT_DIALOG = new PopupManagerViews("PopupManager", "PLAYBOOK_SELECT_DIALOG");
	public static readonly PopupManagerViews PLAYOFF_RUN_POPUP = new PopupManagerViews("PopupManager", "PLAYOFF_RUN_POPUP");
	public static readonly PopupManagerViews PLEASE_WAIT_VIEW = new PopupManagerViews("PopupManager", "PLEASE_WAIT_VIEW");
	public static readonly PopupManagerViews SIMPLE_FULL_CARD_VIEW = new PopupManagerViews("PopupManager", "SIMPLE_FULL_CARD_VIEW");
	public static readonly PopupManagerViews STARTER_BUNDLE_OFFER = new PopupManagerViews("PopupManager", "STARTER_BUNDLE_OFFER");
	public static readonly PopupManagerViews VERIFYING_PURCHASE_POPUP = new PopupManagerViews("PopupManager", "VERIFYING_PURCHASE_POPUP");
	public static readonly PopupManagerViews WAIT_FOR_TRANSITION_VIEW = new PopupManagerViews("PopupManager", "WAIT_FOR_TRANSITION_VIEW");
	public static readonly PopupManagerViews WAIT_MESSAGE_POPUP = new PopupManagerViews("PopupManager", "WAIT_MESSAGE_POPUP");
	#endregion
}

/**-----------------------------------------------------------------*
* ViewManager is the basic container for displaying views in the 
* game. The ViewManager handles the display logic for views and 
* allows view developers to focus on the overall layout and logic.
 *------------------------------------------------------------------*/
public class PopupManager : ViewManager
{
	private static PopupManager s_instance;

	public static PopupManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				// The search runs only while no instance is cached; a found manager is kept for
				// all later calls.
				var list = FindObjectsOfType<PopupManager>();

				if (list.Length > 1)
				{
					Debug.LogError("More than one instance of PopupManager was found!!");
				}

				if (list.Length > 0)
				{
					// The first result is cached, and the GameObjects of all other results are
					// destroyed.
					s_instance = list[0];

					for (int i = 1; i < list.Length; i++)
					{
						Destroy(list[i].gameObject);
					}
				}
				else
				{
					// Used only when no PopupManager is in the scene; the loaded prefab must have
					// a PopupManager component for the cached reference to be set.
					GameObject managerPrefab = Resources.Load<GameObject>("Prefabs/DialogManagers/PopupManager");
					GameObject managerInstance = Instantiate(managerPrefab);
					s_instance = managerInstance.GetComponent<PopupManager>();
				}
			}

			return s_instance;
		}
	}

	/// <summary>
	/// Typed to PopupManagerViews, so this manager only receives its own view constants.
	/// </summary>
	public ViewTracker<TInputData, TOutputData> Display<TInputData, TOutputData>(PopupManagerViews viewType, TInputData data)
	{
		return DisplayInternal<TInputData, TOutputData>(viewType, data);
	}

	#region ViewManager/ViewTransitioner Implementation
	public override IEnumerator AnimateIn(BaseViewAbstract view)
	{
		// The coroutine ends only when the 0.1 s fade-in of ClickBlocker's image has completed.
		yield return ClickBlocker.image.FadeIn(0.1f).WaitForCompletion();
	}

	public override IEnumerator AnimateOut(BaseViewAbstract view)
	{
		// Mirrors AnimateIn with a 0.1 s fade-out, again waiting for it to complete.
		yield return ClickBlocker.image.FadeOut(0.1f).WaitForCompletion();
	}
	#endregion
}
