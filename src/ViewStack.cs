/*
 * Holds the views of one display request, newest first, with index 0 as the current view. AddView
 * instantiates and configures a view while keeping it hidden. Begin, called once the manager makes
 * the stack active, shows the front view. OnClosed destroys each closed view and shows the next.
 * Push layers a new view over the current one and can pass its result back to the current view's
 * OnReturn method.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class ViewStack : MonoBehaviour
{
	private ViewManager _manager;
	private List<BaseViewAbstract> _views;
	private Dictionary<BaseViewAbstract, GameObject> _viewContainers;
	private BaseViewAbstract _currentlyDisplayed;
	private bool _initialized;

	public ViewStack()
	{

	}

	public bool Initialized
	{
		get { return _initialized; }
	}

	public bool Done
	{
		// This is false until Begin runs, so a new stack with no views shown yet is not finished.
		get { return _initialized && _views.Count == 0; }
	}

	public BaseViewAbstract Current
	{
		get { return _views.Count > 0 ? _views[0] : null; }
	}

	public ViewManager Manager
	{
		get { return _manager; }
		// Only the first assignment made while no manager is set takes effect.
		set
		{
			if (_manager == null)
				_manager = value;
		}
	}

	void Awake()
	{
		_views = new List<BaseViewAbstract>();
		_viewContainers = new Dictionary<BaseViewAbstract, GameObject>();
	}

	public BaseView<TInputData, TOutputData> AddView<TInputData, TOutputData>(ViewEnum type, TInputData data)
	{
		// ViewEnum.System must equal the manager's full type name, otherwise no view is created.
		if (type.System != _manager.GetType().ToString())
		{
			Debug.LogError("Attempting to display view meant for system [" + type.System + "] in system [" +
			              _manager.GetType() + "]");
			return null;
		}

		GameObject prefab = Manager.GetDialogPrefab(type.Value);
		if (prefab == null)
		{
			Debug.LogError("View not found [" + type.Value + "]");
			return null;
		}

		GameObject go = (GameObject) GameObject.Instantiate(prefab);
		DontDestroyOnLoad(go);

		BaseView<TInputData, TOutputData> view = go.GetComponent<BaseView<TInputData, TOutputData>>();
		if (view == null)
		{
			Debug.LogError("BaseView component not found for view [" + type.Value + "]");
			Destroy(go);
			return null;
		}

		Canvas c = go.GetComponent<Canvas>();
		// Views that have their own Canvas, or use no canvas, go under this stack and take the
		// manager's sort order unless ForceSortOrder is set. Other views go under the manager's
		// DefaultViewCanvas.
		if (view.DoesNotUseCanvas || c != null)
		{
			go.transform.SetParent(transform, false);
			go.transform.localPosition = Vector3.zero;

			if (c != null && !view.ForceSortOrder)
			{
				c.sortingOrder = _manager.SortOrder;
			}
		}
		else
		{
			Canvas parent = _manager.DefaultViewCanvas;
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = Vector3.zero;
		}

		// If Configure throws, the exception is logged and the view is still added.
		try
		{
			view.Configure(data);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		_viewContainers[view] = go;

		view.gameObject.SetActive(false);
		// Inserting at index 0 makes the view Current. It stays inactive until Display shows it.
		_views.Insert(0, view);
		return view;
	}

	public void Push<TInputData, TOutputData>(ViewEnum viewType, TInputData data, bool closeCurrent)
	{
		StartCoroutine(PushCo<TInputData, TOutputData>(viewType, data, closeCurrent));
	}

	private IEnumerator PushCo<TInputData, TOutputData>(ViewEnum viewType, TInputData data, bool closeCurrent)
	{
		// Captured before AddView, which moves the new view into index 0.
		BaseViewAbstract current = _views[0];
		BaseViewAbstract view = AddView<TInputData, TOutputData>(viewType, data);

		if (closeCurrent)
		{
			current.Close();
		}
		else
		{
			if (view == null)
			{
				yield break;
			}

			yield return StartCoroutine(current.Hide());

			ConfigureRigForSortOrder(view);
			yield return StartCoroutine(view.Display(this));
			_currentlyDisplayed = view;

			Type type = current.GetType();
			// Looks for an instance OnReturn method, public or not, that takes exactly
			// TOutputData. If one exists, this waits for the pushed view to finish and for the
			// current view to be displayed again. It passes the result only if that view is still
			// active.
			MethodInfo mi = type.GetMethod("OnReturn",
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new Type[] {typeof (TOutputData)}, null);

			if (mi != null)
			{
				while (!view.Done)
				{
					yield return null;
				}

				TOutputData result = (TOutputData) view.GetResult();
				while (_currentlyDisplayed != current)
				{
					yield return null;
				}

				if (current != null && current.gameObject != null && current.gameObject.activeSelf)
				{
					mi.Invoke(current, new object[] {result});
				}
			}
		}
	}

	public void OnClosed(BaseViewAbstract view)
	{
		// Unity's bool conversion also treats a destroyed view as null.
		if (!view)
		{
			return;
		}

		_views.Remove(view);
		view.WillDestroy();

		GameObject container = _viewContainers[view];
		// The key stays in the dictionary with a null value.
		_viewContainers[view] = null;
		Destroy(container);

		if (!Done)
		{
			StartCoroutine(ShowNextView());
		}
	}

	public void Begin()
	{
		StartCoroutine(ShowNextView());
		_initialized = true;
	}

	private IEnumerator ShowNextView()
	{
		while (_views.Count > 0)
		{
			BaseViewAbstract next = _views[0];
			// Destroyed views at the front are dropped until a live one is displayed.
			if (next != null && next.gameObject != null)
			{
				ConfigureRigForSortOrder(next);
				yield return StartCoroutine(next.Display(this));
				_currentlyDisplayed = next;
				break;
			}
			else
			{
				_views.RemoveAt(0);
			}
		}
	}

	private void ConfigureRigForSortOrder(BaseViewAbstract view)
	{
		if (view.DoesNotUseCanvas)
		{
			_manager.DefaultViewCamera.enabled = true;
			_manager.ClickCatcherCanvas.gameObject.SetActive(false);
			_manager.ClickBlockerCanvas.gameObject.SetActive(false);
		}
		else
		{
			_manager.ClickCatcherCanvas.gameObject.SetActive(true);
			_manager.ClickBlockerCanvas.gameObject.SetActive(true);

			// Without child canvases, the blocker takes the manager's order and the catcher sits
			// ten above it. With canvases at 5, 8 and 3 (inactive ones count too), the catcher
			// goes to 10 and the blocker to 1.
			int above = Manager.SortOrder + 10;
			int under = Manager.SortOrder;
			Canvas[] canvases = view.GetComponentsInChildren<Canvas>(true);
			if (canvases != null && canvases.Length > 0)
			{
				above = canvases[0].sortingOrder;
				under = canvases[0].sortingOrder;

				for (int i = 1; i < canvases.Length; i++)
				{
					if (canvases[i].sortingOrder > above)
					{
						above = canvases[i].sortingOrder;
					}
					else if (canvases[i].sortingOrder < under)
					{
						under = canvases[i].sortingOrder;
					}
				}

				above += 2;
				under -= 2;
			}

			Manager.ClickCatcherCanvas.sortingOrder = above;
			Manager.ClickBlockerCanvas.sortingOrder = under;
		}
	}

	public void Clear()
	{
		if (!Done)
		{
			// Views behind the front one are destroyed without Close, and only the front view is
			// closed.
			for (int i = _views.Count - 1; i > 0; i--)
			{
				Destroy(_views[i].gameObject);
			}

			_views[0].Close();
		}
	}
}
