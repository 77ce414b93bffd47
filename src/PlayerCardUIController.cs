/*
 * Lets a player card follow the pointer and, when a drop that needs a zone is cancelled, returns
 * it to where it started. OnDraggingBegins records the view's parent, positions and scale. It may
 * rescale the view and reparent it onto a canvas drag layer. Each later update projects the
 * pointer onto the plane through the card, facing its up axis. The card's depth is lifted toward
 * the camera in proportion to the ray distance, and ReturnToDock tweens it back using the recorded
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using TMPro;


// draggable

public class PlayerCardUIController : PlayerCardBaseUIController<PlayerCard> {

	private Vector3 _initialDragOffset;
	private Transform _originalParent;
	private Vector3 _originalPosition;
	private Vector3 _originalScale;
	private Vector3 _originalLocalPosition;
	private float _dragZPercentage;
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

		Transform dragLayer = _optionalDragLayer != null ? _optionalDragLayer.transform : View.transform.root;
		// Without an optional layer the view's root is used; only a layer with a Canvas takes the
		// card, and that choice sets the depth fraction to 0.05 instead of 0.06.
		Canvas canvas = _optionalDragLayer != null ? _optionalDragLayer.GetComponent<Canvas>() : dragLayer.GetComponent<Canvas>();
		if(canvas != null)
		{
			View.transform.SetParent(dragLayer);
			View.transform.SetAsLastSibling();
			_dragZPercentage = 0.05f;
		}
		else
			_dragZPercentage = 0.06f;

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
		Plane plane = new Plane(View.transform.up, View.transform.position);
		float distance = 0f;
		// The hit result is ignored; a ray parallel to the plane leaves distance at 0, so the
		// target is the ray origin and z stays at its start value.
		plane.Raycast(ray, out distance);
		Vector3 target = ray.GetPoint(distance);

		// z is the start z minus distance times the fraction; for example, start z 10, distance
		// 200 and fraction 0.05 give z 0.
		View.transform.position = new Vector3(target.x, target.y, _originalPosition.z - distance*_dragZPercentage);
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
