/*
 * Shows tutorial messages through a single TUTORIAL_VIEW. The static ShowMessage overloads build a
 * TutorialViewData from their arguments, or take a prepared one, and display it through the lazily
 * resolved Instance; DisplayInternal returns a tracker for the view's bool result. The manager
 * owns two container objects, a click catcher and a click blocker. Both are switched off when the
 * manager is created from its prefab, and again whenever a view animates out.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class TutorialManagerViews : ViewEnum
{

	public TutorialManagerViews(string system, string value) : base(system, value)
	{
	}

	#region TutorialManager Types
	public static readonly TutorialManagerViews TUTORIAL_VIEW = new TutorialManagerViews("TutorialManager", "TUTORIAL_VIEW");
	#endregion
}
/**-----------------------------------------------------------------* */
/**
* ViewManager is the basic container for displaying views in the
* game. The ViewManager handles the display logic for views and
* allows view developers to focus on the overall layout and logic.
 *------------------------------------------------------------------*
*/
public class TutorialManager : ViewManager
{
	#region Fields
	private static TutorialManager s_instance;
	public GameObject ClickCatcherContainer;

	public GameObject ClickBlockerContainer;
	#endregion

	#region Properties

	public static TutorialManager Instance
	{
		get
		{
			// Resolved on first use: a manager already in the scene is kept and any extra ones are
			// destroyed; otherwise the prefab is instantiated.
			if (s_instance == null)
			{
				var list = FindObjectsOfType<TutorialManager>();

				if (list.Length > 1)
				{
					Debug.LogError("More than one instance of TutorialManager was found!!");
				}

				if (list.Length > 0)
				{
					s_instance = list[0];

					for (int i = 1; i < list.Length; i++)
					{
						Destroy(list[i].gameObject);
					}
				}
				else
				{
					GameObject managerPrefab = Resources.Load<GameObject>("Prefabs/DialogManagers/TutorialManager");
					GameObject managerInstance = Instantiate(managerPrefab);
					s_instance = managerInstance.GetComponent<TutorialManager>();
					// Only a freshly instantiated manager has its containers switched off here;
					// one found in the scene keeps whatever state it already had.
					s_instance.ClickBlockerContainer.SetActive(false);
					s_instance.ClickCatcherContainer.SetActive(false);
				}
			}

			return s_instance;
		}
	}
	#endregion

	#region Methods
	public static ViewTracker<TutorialViewData, bool> ShowMessage(
		string title,
		string message,
		bool hideBackground = false)
	{
		// The short overloads fill in defaults and defer to the full one: anchor MIDDLE, an empty
		// target list and a visible close button.
		return ShowMessage(
				title,
				message,
				TutorialViewData.TutorialAnchor.MIDDLE,
				new List<GameObject>(), true, hideBackground);
	}

	public static ViewTracker<TutorialViewData, bool> ShowMessage(
		string title,
		string message,
		TutorialViewData.TutorialAnchor anchor,
		bool hideBackground = false)
	{
		// Same defaults as above, except that the caller picks the anchor.
		return ShowMessage(title, message, anchor,
		   new List<GameObject>(), true, hideBackground);
	}

	public static ViewTracker<TutorialViewData, bool> ShowMessage(
		string title,
		string message,
		TutorialViewData.TutorialAnchor anchor,
		List<GameObject> targetObjects,
		bool showCloseBtn,
		bool hideBackground = false)
	{
		// Each call creates new data, so settings never carry over from an earlier message.
		var data = new TutorialViewData();
		data.TargetObjects = targetObjects;
		data.Message = message;
		data.Title = title;
		data.Anchor = anchor;
		data.ShowCloseButton = showCloseBtn;
		data.HideBackground = hideBackground;

		return Instance.DisplayInternal<TutorialViewData, bool>(TutorialManagerViews.TUTORIAL_VIEW, data);
	}

	public static ViewTracker<TutorialViewData, bool> ShowMessage(
		string title,
		string message,
		TutorialViewData.TutorialAnchor anchor,
		List<GameObject> targetObjects,
		List<ArrowTarget> arrows,
		bool showCloseBtn,
		bool hideBackground = false,
		bool allowClickThrough = false)
	{
		var data = new TutorialViewData();
		data.TargetObjects = targetObjects;
		// This overload also sets ArrowTargets; the other builders leave it at its default.
		data.ArrowTargets = arrows;
		data.Message = message;
		data.Title = title;
		data.Anchor = anchor;
		data.ShowCloseButton = showCloseBtn;
		data.HideBackground = hideBackground;

		return Instance.DisplayInternal<TutorialViewData, bool>(TutorialManagerViews.TUTORIAL_VIEW, data);
	}

	public static ViewTracker<TutorialViewData, bool> ShowMessage(TutorialViewData data)
	{
		// Shows caller-built data as given, without applying any defaults.
		return Instance.DisplayInternal<TutorialViewData, bool>(TutorialManagerViews.TUTORIAL_VIEW, data);
	}
	#endregion

	#region ViewManager/ViewTransitioner Implementation

	public ViewTracker<TInputData, TOutputData> Display<TInputData, TOutputData>(TutorialManagerViews viewType, TInputData data)
	{
		return DisplayInternal<TInputData, TOutputData>(viewType, data);
	}

	public override IEnumerator AnimateIn(BaseViewAbstract view)
	{
		yield break;
	}

	public override IEnumerator AnimateOut(BaseViewAbstract view)
	{
		// Goes through Instance rather than this, so the singleton's containers are the ones
		// switched off even if another manager runs the transition.
		Instance.ClickBlockerContainer.SetActive(false);
		Instance.ClickCatcherContainer.SetActive(false);
		yield break;
	}
	#endregion
}
