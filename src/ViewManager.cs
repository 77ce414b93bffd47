/*
 * Shows views one stack at a time. Each request builds a ViewStack holding the requested view and
 * queues it. One coroutine, started in Start, moves stacks from the queue into _stack, waits for
 * each to finish and destroys it. Coroutines for each request poll _stack to learn when their
 * stack becomes active, start it and capture the view's result, which callers read through a
 * ViewTracker. A blocker and a catcher, each a button on its own canvas, limit input to the views
 * and close the current view on an outside click.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bundles what one display request returns: the view, the routine whose Value holds the view's
/// result once it finishes, and two coroutines callers can yield on.
/// </summary>
public class ViewTracker<TInputData, TOutputData>
{
	private BaseView<TInputData, TOutputData> _view;
	private ViewAsyncRoutine<TOutputData> _enumerator;
	private Coroutine _dialogRoutine;
	private Coroutine _stackRoutine;

	public ViewTracker(BaseView<TInputData, TOutputData> view, ViewAsyncRoutine<TOutputData> enumerator,
		Coroutine dialogRoutine, Coroutine stackRoutine)
	{
		_view = view;
		_enumerator = enumerator;
		_dialogRoutine = dialogRoutine;
		_stackRoutine = stackRoutine;
	}

	public Coroutine DialogCoroutine
	{
		get { return _dialogRoutine; }
	}

	public Coroutine StackCoroutine
	{
		get { return _stackRoutine; }
	}

	public TOutputData DialogOutput
	{
		get { return _enumerator.Value; }
	}

	public BaseView<TInputData, TOutputData> View
	{
		get { return _view; }
	}
}

[RequireComponent(typeof(ViewPrefabRegistry))]
public abstract class ViewManager : MonoBehaviour
{
	public int SortOrder;
	public Color Background;
	public Button ClickCatcher;
	public Button ClickBlocker;

	public Canvas ClickCatcherCanvas;
	public Canvas ClickBlockerCanvas;

	public Canvas DefaultViewCanvas;
	public Camera DefaultViewCamera;

	private ViewPrefabRegistry _prefabs;
	private Queue<ViewStack> _queue;
	private ViewStack _stack;

	public abstract IEnumerator AnimateIn(BaseViewAbstract view);

	public abstract IEnumerator AnimateOut(BaseViewAbstract view);

	public float BackgroundFadeTime = 0.25f;
	private float _fadeInAlpha = 1f;

	protected ViewManager()
	{

	}

	public BaseViewAbstract CurrentView
	{
		get { return _stack == null ? null : _stack.Current; }
	}

	public bool HasView
	{
		get { return CurrentView != null; }
	}

	public bool HasQueue
	{
		get { return _queue != null && _queue.Count > 0; }
	}

	public virtual void Awake()
	{
		DontDestroyOnLoad(gameObject);

		_prefabs = GetComponent<ViewPrefabRegistry>();
		_queue = new Queue<ViewStack>();

		ClickBlockerCanvas.sortingOrder = SortOrder;
		ClickCatcherCanvas.sortingOrder = SortOrder + 10;

		ClickBlocker.image.color = Background;

		ClickBlocker.gameObject.SetActive(false);
		ClickCatcher.gameObject.SetActive(false);

		ClickBlocker.onClick.AddListener(ClickBlockerPressed);
		ClickCatcher.onClick.AddListener(ClickCatcherPressed);
	}

	public virtual void Start()
	{
		StartCoroutine(MonitorQueue());
	}

	protected ViewTracker<TInputData, TOutputData> DisplayInternal<TInputData, TOutputData>(ViewEnum viewType,
		TInputData data)
	{
		GameObject go = new GameObject("View Stack");
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;

		ViewStack stack = go.AddComponent<ViewStack>();
		stack.Manager = this;

		BaseView<TInputData, TOutputData> view = stack.AddView<TInputData, TOutputData>(viewType, data);
		_queue.Enqueue(stack);

		// TrackView runs inside ViewAsyncRoutine, so its last yielded value, the view's result,
		// becomes DialogOutput. TrackStack ends once the stack is no longer the active one.
		ViewAsyncRoutine<TOutputData> wait = new ViewAsyncRoutine<TOutputData>(TrackView(stack, view));
		Coroutine dialogCoroutine = StartCoroutine(wait);
		Coroutine stackCoroutine = StartCoroutine(TrackStack(stack));

		ViewTracker<TInputData, TOutputData> ret =
			new ViewTracker<TInputData, TOutputData>(view, wait, dialogCoroutine, stackCoroutine);
		return ret;
	}

	private IEnumerator MonitorQueue()
	{
		// Only this loop assigns _stack, so one stack is active at a time and later stacks wait in
		// arrival order.
		while (true)
		{
			while (_queue.Count == 0)
			{
				yield return null;
			}

			_stack = _queue.Dequeue();
			// Done stays false until Begin has run, so a stack is not destroyed before it is
			// shown.
			while (!_stack.Done)
			{
				yield return null;
			}

			Destroy(_stack.gameObject);
			_stack = null;

			// Input limiting and click-to-close are switched off only when no stack is waiting.
			if (_queue.Count == 0)
			{
				ClickAnywhereToClose(false);
				LimitInputToViews(false);
			}
		}
	}

	private IEnumerator TrackView(ViewStack stack, BaseViewAbstract dialog)
	{
		while (stack != _stack)
		{
			yield return null;
		}

		stack.Begin();
		while (!dialog.Done)
		{
			yield return null;
		}

		yield return dialog.GetResult();
	}

	private IEnumerator TrackStack(ViewStack stack)
	{
		// The first loop waits until the stack becomes active and the second until it stops being
		// active.
		while (stack != null && stack != _stack)
		{
			yield return null;
		}

		while (stack != null && stack == _stack)
		{
			yield return null;
		}
	}

	private void ClickBlockerPressed()
	{

	}

	private void ClickCatcherPressed()
	{
		OnCloseAnywhere();
	}

	protected void OnCloseAnywhere()
	{
		// The catcher is deactivated before Close so it stops taking clicks. Nothing happens when
		// no stack is active, when it has finished, or when it holds no view.
		if (_stack != null && !_stack.Done && _stack.Current != null)
		{
			ClickCatcher.gameObject.SetActive(false);
			_stack.Current.Close();
		}
	}

	public GameObject GetDialogPrefab(string dialog)
	{
		return _prefabs.GetDialogPrefab(dialog);
	}

	public void ClickAnywhereToClose(bool value)
	{
		ClickCatcher.gameObject.SetActive(value);
	}

	public void LimitInputToViews(bool value)
	{
		LimitInputToDialogsInternal(value, Background.a);
	}

	public void LimitInputToViews(bool value, float alpha)
	{
		LimitInputToDialogsInternal(value, alpha);
	}

	private void LimitInputToDialogsInternal(bool value, float alpha)
	{
		if (BackgroundFadeTime <= 0)
		{
			if (value)
			{
				Color color = new Color(Background.r, Background.g, Background.b, alpha);
				ClickBlocker.image.color = color;
				ClickBlocker.gameObject.SetActive(true);
			}
			else
			{
				ClickBlocker.gameObject.SetActive(false);
			}
		}
		else
		{
			// The fades are started and stopped by name because StopCoroutine(string) stops only
			// coroutines started with that same string. This cancels a running fade before the
			// next one begins.
			StopCoroutine("FadeIn");
			StopCoroutine("FadeOut");

			if (value)
			{
				_fadeInAlpha = alpha;
				StartCoroutine("FadeIn");
			}
			else if (ClickBlocker.gameObject.activeSelf)
			{
				StartCoroutine("FadeOut");
			}
		}
	}

	public void Clear()
	{
		// Waiting stacks are dequeued and cleared. The active stack is only cleared, and
		// MonitorQueue destroys it after it reports Done.
		while (_queue.Count > 0)
		{
			ViewStack s = _queue.Dequeue();
			s.Clear();
			Destroy(s);
		}

		if (_stack != null)
		{
			_stack.Clear();
		}

		ClickBlocker.gameObject.SetActive(false);
		ClickCatcher.gameObject.SetActive(false);
	}

	private IEnumerator FadeIn()
	{
		ClickBlocker.gameObject.SetActive(true);

		// time only decides whether to fade; it is zero when the alpha already equals the target.
		// Alpha then climbs from zero by the real seconds elapsed, so a target of 0.8 takes about
		// 0.8 seconds whatever BackgroundFadeTime is. Using realtimeSinceStartup keeps the fade
		// moving when timeScale is zero.
		float time = BackgroundFadeTime * ((_fadeInAlpha - ClickBlocker.image.color.a) / _fadeInAlpha);
		time = Mathf.Abs(time);

		if (time > 0)
		{
			float last = Time.realtimeSinceStartup;
			Color color = ClickBlocker.image.color;
			float val = 0;

			while (val < _fadeInAlpha)
			{
				yield return null;

				val += Time.realtimeSinceStartup - last;
				last = Time.realtimeSinceStartup;
				val = Mathf.Min(val, _fadeInAlpha);

				color.a = val;
				ClickBlocker.image.color = color;
			}
		}
	}

	private IEnumerator FadeOut()
	{
		// Alpha falls from its current value by the real seconds elapsed, for example from 0.6 to
		// zero in about 0.6 seconds. The blocker is deactivated at the end even when no fade ran.
		float time = BackgroundFadeTime * 0.5f * (ClickBlocker.image.color.a / Background.a);
		time = Mathf.Abs(time);

		if (time > 0)
		{
			float last = Time.realtimeSinceStartup;
			Color color = ClickBlocker.image.color;
			float val = color.a;

			while (val > 0)
			{
				yield return null;

				val -= Time.realtimeSinceStartup - last;
				last = Time.realtimeSinceStartup;
				val = Mathf.Max(val, 0);

				color.a = val;
				ClickBlocker.image.color = color;
			}
		}

		ClickBlocker.gameObject.SetActive(false);
	}
}
