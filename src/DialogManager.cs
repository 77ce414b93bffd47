/*
 * Declares the named dialog views and the scene-wide DialogManager that shows them. Each
 * DialogManagerViews constant pairs the system name "DialogManager" with its own identifier, and
 * Display accepts only these constants before handing off to the base class's DisplayInternal.
 * Instance resolves a single manager, reusing one already in the scene or creating it from a
 * prefab, and the transition hooks add no animation.
 */
using System.Collections;
using UnityEngine;

public class DialogManagerViews : ViewEnum {

	public DialogManagerViews(string system, string value) : base(system, value) {
	}

	#region DialogManager Types
	public static readonly DialogManagerViews ACHIEVEMENT_REWARD_VIEW = new DialogManagerViews("DialogManager", "ACHIEVEMENT_REWARD_VIEW");
	public static readonly DialogManagerViews AI_GAME_RESULTS_VIEW = new DialogManagerViews("DialogManager", "AI_GAME_RESULTS_VIEW");
	public static readonly DialogManagerViews DAILY_CHALLENGE_DIALOG = new DialogManagerViews("DialogManager", "DAILY_CHALLENGE_DIALOG");
	public static readonly DialogManagerViews DAILY_CHALLENGE_GAME_END_VIEW = new DialogManagerViews("DialogManager", "DAILY_CHALLENGE_GAME_END_VIEW");
	public static readonly DialogManagerViews FINDING_OPPONENT_VIEW = new DialogManagerViews("DialogManager", "FINDING_OPPONENT_VIEW");
	public static readonly DialogManagerViews GAME_RESULTS_VIEW = new DialogManagerViews("DialogManager", "GAME_RESULTS_VIEW");
	public static readonly DialogManagerViews LEAGUE_CHALLENGE_VIEW = new DialogManagerViews("DialogManager", "LEAGUE_CHALLENGE_VIEW");
	/// <summary>
	/// OPTIONS_VIEW also exists in PopupManagerViews; the two differ in their system string, which
	/// is "DialogManager" here.
	/// </summary>
	public static readonly DialogManagerViews OPTIONS_VIEW = new DialogManagerViews("DialogManager", "OPTIONS_VIEW");
	public static readonly DialogManagerViews SEASON_GAME_END_VIEW = new DialogManagerViews("DialogManager", "SEASON_GAME_END_VIEW");
	public static readonly DialogManagerViews SEASON_PURCHASE_VIEW = new DialogManagerViews("DialogManager", "SEASON_PURCHASE_VIEW");
	public static readonly DialogManagerViews SEASON_VIEW = new DialogManagerViews("DialogManager", "SEASON_VIEW");
	public static readonly DialogManagerViews SOCIAL_VIEW = new DialogManagerViews("DialogManager", "SOCIAL_VIEW");
	public static readonly DialogManagerViews STORE_DIALOG = new DialogManagerViews("DialogManager", "STORE_DIALOG");
	public static readonly DialogManagerViews STRATEGY_SELECTION_VIEW = new DialogManagerViews("DialogManager", "STRATEGY_SELECTION_VIEW");
	public static readonly DialogManagerViews TEAM_SELECT_DIALOG = new DialogManagerViews("DialogManager", "TEAM_SELECT_DIALOG");
	#endregion
}

/**-----------------------------------------------------------------*
* ViewManager is the basic container for displaying views in the 
* game. The ViewManager handles the display logic for views and 
* allows view developers to focus on the overall layout and logic.
 *------------------------------------------------------------------*/
public class DialogManager : ViewManager
{
	private static DialogManager s_instance;

	public static DialogManager Instance
	{
		get
		{
			// The search runs only while no instance is cached; after that, the stored reference
			// is returned without searching.
			if (s_instance == null)
			{
				var list = FindObjectsOfType<DialogManager>();

				if (list.Length > 1)
				{
					Debug.LogError("More than one instance of DialogManager was found!!");
				}

				if (list.Length > 0)
				{
					// The first manager found is kept and the GameObjects of the rest are
					// destroyed; with three found, entries 1 and 2 are destroyed and entry 0 is
					// cached.
					s_instance = list[0];

					for (int i = 1; i < list.Length; i++)
					{
						Destroy(list[i].gameObject);
					}
				}
				else
				{
					// With none in the scene, the manager is instantiated from this Resources
					// path; the prefab must carry a DialogManager component, or GetComponent
					// yields null.
					GameObject managerPrefab = Resources.Load<GameObject>("Prefabs/DialogManagers/DialogManager");
					GameObject managerInstance = Instantiate(managerPrefab);
					s_instance = managerInstance.GetComponent<DialogManager>();
				}
			}

			return s_instance;
		}
	}

	/// <summary>
	/// The parameter type limits callers to DialogManagerViews constants, so views belonging to
	/// other managers cannot be requested here.
	/// </summary>
	public ViewTracker<TInputData, TOutputData> Display<TInputData, TOutputData>(DialogManagerViews viewType, TInputData data)
	{
		return DisplayInternal<TInputData, TOutputData>(viewType, data);
	}

	#region ViewManager/ViewTransitioner Implementation
	public override IEnumerator AnimateIn(BaseViewAbstract view)
	{
		// No transition: the coroutine ends at once, so dialogs appear and disappear without
		// animation.
		yield break;
	}

	public override IEnumerator AnimateOut(BaseViewAbstract view)
	{
		yield break;
	}
	#endregion
}
