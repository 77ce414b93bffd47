/*
 * Lets a player card instance follow the pointer and, when a drop that needs a zone is cancelled,
 * returns it to where it started. OnDraggingBegins records the view's parent, positions and scale.
 * It may rescale the view and reparent it onto a drag layer. Each later update projects the
 * pointer onto the card's plane and places the card there at a fixed z. ReturnToDock uses the
 * recorded state to tween the card back, then re-enables dragging.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;


public class PlayerCardInstanceUIController : PlayerCardBaseUIController<PlayerCardInstance> {

	private Vector3 _initialDragOffset;
	private Transform _originalParent;
	private Vector3 _originalPosition;
	private Vector3 _originalScale;

	private Vector3 _originalLocalPosition;
	private float _dragZ;
	private Transform _optionalDragLayer;
	private Vector3? _optionalDragScale;

	private EventHandler _handler;
	private bool _destroyOnRedock;


	protected override void ConfigureEventHandler(EventHandler handler)
	{
		_handler = handler;
		handler.DragEnabled = true;
	}
	public void SetOptionalDragLayer(Transform optionalDragLayer)
	{
		_optionalDragLayer = optionalDragLayer;
	}

	public void SetOptionalDragScale(Vector3? optionalDragScale)
	{
		_optionalDragScale = optionalDragScale;
	}

	public void SetDestroyOnRedock()
	{
		_destroyOnRedock = true;
	}

	public override void OnDraggingBegins(PointerEventData data)
	{
		_originalParent = View.transform.parent;
		_originalPosition = View.transform.position;
		_originalScale = View.transform.localScale;
		_originalLocalPosition = View.transform.localPosition;

		if(_optionalDragScale != null)
			View.transform.localScale = _optionalDragScale.GetValueOrDefault();

		// Without an optional layer the view's root is used; the card is only reparented when that
		// layer has a Canvas, which also selects z 60 rather than 70.
		Transform dragLayer = _optionalDragLayer != null ? _optionalDragLayer.transform : View.transform.root;
		Canvas canvas = _optionalDragLayer != null ? _optionalDragLayer.GetComponent<Canvas>() : dragLayer.GetComponent<Canvas>();
		if(canvas != null)
		{
			View.transform.SetParent(dragLayer);
			View.transform.SetAsLastSibling();
			_dragZ = 60;
		}
		else
			_dragZ = 70;

		AlignCardWithTouch(data);

	}

	public override void OnDraggingUpdate(PointerEventData data)
	{
		AlignCardWithTouch( data );
	}

	public override void OnDropped(PointerEventData data)
	{
		AlignCardWithTouch( data );
		_handler.DragEnabled = true;
	}

	private void AlignCardWithTouch( PointerEventData data )
	{
		Ray ray = Camera.main.ScreenPointToRay(data.position);

		// project onto projection place
		Plane plane = new Plane(View.transform.forward, View.transform.position);
		float distance = 0f;
		// The hit result is ignored; a ray parallel to the plane leaves distance at 0, so the
		// target is the ray origin.
		plane.Raycast(ray, out distance);
		Vector3 target = ray.GetPoint(distance);

		// Only x and y follow the pointer; z stays at the depth chosen when the drag began.
		View.transform.position = new Vector3(target.x, target.y, _dragZ);
	}

	public override void OnDropCanceled(PointerEventData data)
	{
		// Dragging is disabled until the return tween completes, so a new drag cannot start
		// mid-return.
		_handler.DragEnabled = false;
		if( RequiresDropZone )
		{
			ReturnToDock();
		}
		else
		{
			_handler.DragEnabled = true;
		}
	}

	private void ReturnToDock()
	{
		if(_originalParent != null)
		{
			View.transform.SetParent(_originalParent);
			var duration = 0.15f;
			// Position tweens back in world space over 0.15 seconds. On completion the card is
			// moved last among its siblings and snapped to its recorded local position. It is then
			// made draggable again and destroyed if SetDestroyOnRedock was called.
			DOTween.To(() => View.transform.position, x => View.transform.position = x, _originalPosition, duration)
				.OnComplete(
					() => {
						View.transform.SetAsLastSibling();
						View.transform.localPosition = _originalLocalPosition;
						_handler.DragEnabled = true;
						if(_destroyOnRedock)
							Destroy();
					});

			// Scale returns in half the time, 0.075 seconds, and is set exactly when done.
			DOTween.To(() => View.transform.localScale, x => View.transform.localScale = x, _originalScale, duration*0.5f)
				.OnComplete(() => View.transform.localScale = _originalScale);
		}
	}
}
