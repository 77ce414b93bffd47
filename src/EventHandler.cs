/*
 * Turns EventSystem pointer callbacks into tap, double-tap, drag and long-press events, with
 * CurrentState as a state machine advanced by the callbacks and by Update. With double tap
 * enabled, a click is queued and Update raises SingleTap once DoubleTapIntervalSeconds passes
 * without a second click. A pointer down starts a long-press timer that Update turns into
 * LongPressStarts and then per-frame updates. A click after a long press or drag is swallowed.
 * DisableAll blocks handling, and DisabledAfterTapInterval sets it for a while after each tap.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using TC.Common;
using UnityEngine;
using UnityEngine.EventSystems;

public class EventHandler : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
{
	public enum State
	{
		None,
		MonitorClick,
		Dragging,
		MonitorLongPress,
		LongPress
	}

	public bool DisableAll;

	public bool DoubleTapEnabled;

	public bool TapEnabled = true;

	public float DoubleTapIntervalSeconds = 0.3f;

	public bool DragEnabled;

	public bool LongPressEnabled;

	public float LongPressThreshold = 0.75f;

	/// <summary>
	/// Seconds DisableAll stays on after a tap; zero or less turns this off.
	/// </summary>
	public float DisabledAfterTapInterval;

	public float DragStartTime;

	/// <summary>
	/// The event held back for a delayed SingleTap or LongPressStarts.
	/// </summary>
	private PointerEventData _queuedClick;

	/// <summary>
	/// Time of the last click or pointer down; both timers measure from it.
	/// </summary>
	private float _lastEvent;

	private bool _dragLock;

	/// <summary>
	/// Set when a long press ends so the click that follows pointer up is ignored.
	/// </summary>
	private bool _swallowClick;

	/// <summary>
	/// Marks DisableAll as set by the timer, so OnDisable can clear it.
	/// </summary>
	private bool _timedDisable;
	
	public State CurrentState
	{
		get;
		private set;
	}

	/// <summary>
	/// Every event starts with an empty delegate, so raising it without subscribers does not throw.
	/// </summary>
	[method: MethodImpl(MethodImplOptions.Synchronized)]
	public event Action<EventHandler, PointerEventData> SingleTap = delegate
	{
	};

	[method: MethodImpl(MethodImplOptions.Synchronized)]
	public event Action<EventHandler, PointerEventData> DoubleTap = delegate
	{
	};

	[method: MethodImpl(MethodImplOptions.Synchronized)]
	public event Action<EventHandler, PointerEventData> DraggingStarts = delegate
	{
	};

	[method: MethodImpl(MethodImplOptions.Synchronized)]
	public event Action<EventHandler, PointerEventData> DraggingUpdate = delegate
	{
	};

	[method: MethodImpl(MethodImplOptions.Synchronized)]
	public event Action<EventHandler, PointerEventData> DraggingStops = delegate
	{
	};

	[method: MethodImpl(MethodImplOptions.Synchronized)]
	public event Action<EventHandler, PointerEventData> LongPressStarts = delegate
	{
	};

	[method: MethodImpl(MethodImplOptions.Synchronized)]
	public event Action<EventHandler, float> LongPressUpdate = delegate
	{
	};

	[method: MethodImpl(MethodImplOptions.Synchronized)]
	public event Action<EventHandler, float> LongPressStops = delegate
	{
	};

	public void OnPointerClick(PointerEventData eventData)
	{
		if (DisableAll)
		{
			return;
		}
		if (_swallowClick || CurrentState == State.LongPress || CurrentState == State.Dragging)
		{
			_swallowClick = false;
			CurrentState = State.None;
			return;
		}
		_lastEvent = Time.time;
		// A second click with clickCount 2 fires DoubleTap and drops the queued click, so Update
		// never raises SingleTap for the first one.
		if (DoubleTapEnabled && eventData.clickCount == 2)
		{
			this.DoubleTap(this, eventData);
			CurrentState = State.None;
			_queuedClick = null;
			DisableIfNeeded();
		}
		else if (TapEnabled)
		{
			if (!DoubleTapEnabled)
			{
				this.SingleTap(this, eventData);
				CurrentState = State.None;
				DisableIfNeeded();
			}
			else
			{
				CurrentState = State.MonitorClick;
				_queuedClick = eventData;
			}
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		_swallowClick = false;
		if (!DisableAll && CurrentState == State.None && LongPressEnabled)
		{
			CurrentState = State.MonitorLongPress;
			_queuedClick = eventData;
			_lastEvent = Time.time;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		_dragLock = false;
		if (!DisableAll)
		{
			if (CurrentState == State.LongPress)
			{
				// The value passed is the time held beyond the threshold. Example: threshold 0.75,
				// down at 10.0, up at 11.5 gives 0.75.
				this.LongPressStops(this, Time.time - _lastEvent - LongPressThreshold);
				CurrentState = State.None;
				_swallowClick = true;
			}
			else if (CurrentState == State.MonitorLongPress)
			{
				// Released before the threshold, so the press falls back to normal tap handling.
				CurrentState = State.None;
			}
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (!DisableAll && DragEnabled)
		{
			CurrentState = State.Dragging;
			DragStartTime = Time.time;
			this.DraggingStarts(this, eventData);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (DisableAll || !DragEnabled)
		{
			return;
		}
		if (!DragEnabled && !_dragLock)
		{
			this.DraggingStops(this, eventData);
			CurrentState = State.None;
			DragStartTime = 0f;
			_dragLock = true;
		}
		// Each drag movement is forwarded while no lock is set.
		if (!_dragLock && !DisableAll)
		{
			this.DraggingUpdate(this, eventData);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!DisableAll && DragEnabled)
		{
			_dragLock = false;
			if (!DisableAll && DragEnabled)
			{
				this.DraggingStops(this, eventData);
				CurrentState = State.None;
				DragStartTime = 0f;
			}
		}
	}

	protected void OnDisable()
	{
		CurrentState = State.None;
		// Clears a DisableAll set by StartTimedDisable, so the handler isn't left blocked if that
		// coroutine never finished.
		if (_timedDisable)
		{
			_timedDisable = false;
			DisableAll = false;
		}
	}

	protected void Update()
	{
		switch (CurrentState)
		{
		case State.MonitorClick:
			// Example: a click at 5.0 with interval 0.3 raises SingleTap on the first frame after
			// 5.3.
			if (Time.time - _lastEvent > DoubleTapIntervalSeconds)
			{
				this.SingleTap(this, _queuedClick);
				CurrentState = State.None;
				_queuedClick = null;
			}
			break;
		case State.MonitorLongPress:
			if (Time.time - _lastEvent > LongPressThreshold)
			{
				this.LongPressStarts(this, _queuedClick);
				CurrentState = State.LongPress;
				_queuedClick = null;
			}
			break;
		case State.LongPress:
			// Reports seconds held beyond the threshold, every frame until pointer up.
			this.LongPressUpdate(this, Time.time - _lastEvent - LongPressThreshold);
			break;
		case State.None:
		case State.Dragging:
			break;
		}
	}

	private void DisableIfNeeded()
	{
		if (DisabledAfterTapInterval > 0f)
		{
			StartCoroutine(StartTimedDisable());
		}
	}

	private IEnumerator StartTimedDisable()
	{
		DisableAll = true;
		_timedDisable = true;
		yield return new WaitForSeconds(DisabledAfterTapInterval);
		DisableAll = false;
		_timedDisable = false;
	}
}
