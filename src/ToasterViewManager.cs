/*
 * Declares the two toast view constants and the scene-wide ToasterViewManager, which displays them
 * through the base class's DisplayInternal with no transition animation.
 */
using System.Collections;
using UnityEngine;

public class ToasterViewManagerViews : ViewEnum {

	public ToasterViewManagerViews(string system, string value) : base(system, value) {
	}

	#region ToasterViewManager Types
	public static readonly ToasterViewManagerViews BASIC_TOAST_VIEW = new ToasterViewManagerViews("ToasterViewManager", "BASIC_TOAST_VIEW");
	public static readonly ToasterViewManagerViews ICON_TOAST_VIEW = new ToasterViewManagerViews("ToasterViewManager", "ICON_TOAST_VIEW");
	#endregion
}

/**-----------------------------------------------------------------*
 * ViewManager is the basic container for displaying views in the 
 * game. The ViewManager handles the display logic for views and 
 * allows view developers to focus on the overall layout and logic.
 *------------------------------------------------------------------*/
public class ToasterViewManager : ViewManager
{
	private static ToasterViewManager s_instance;

	public static ToasterViewManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				var list = FindObjectsOfType<ToasterViewManager>();

				if (list.Length > 1)
				{
					Debug.LogError("More than one instance of ToasterViewManager was found!!");
				}

				// The first manager found becomes the singleton; when more than one exists, the
				// only handling here is the error log, and none are destroyed.
				if (list.Length > 0)
				{
					s_instance = list[0];
				}
				else
				{
					// Unlike the dialog and popup managers, this prefab is loaded from the Prefabs
					// root rather than from Prefabs/DialogManagers.
					GameObject managerPrefab = Resources.Load<GameObject>("Prefabs/ToasterViewManager");
					GameObject managerInstance = Instantiate(managerPrefab);
					s_instance = managerInstance.GetComponent<ToasterViewManager>();
				}
			}

			return s_instance;
		}
	}

	/// <summary>
	/// Accepts only ToasterViewManagerViews constants, that is, BASIC_TOAST_VIEW or
	/// ICON_TOAST_VIEW.
	/// </summary>
	public ViewTracker<TInputData, TOutputData> Display<TInputData, TOutputData>(ToasterViewManagerViews viewType, TInputData data)
	{
		return DisplayInternal<TInputData, TOutputData>(viewType, data);
	}

	#region ViewManager/ViewTransitioner Implementation
	/// <summary>
	/// Toasts show and hide with no animation; both hooks end immediately.
	/// </summary>
	public override IEnumerator AnimateIn(BaseViewAbstract view)
	{
		yield break;
	}

	public override IEnumerator AnimateOut(BaseViewAbstract view)
	{
		yield break;
	}
	#endregion
}
