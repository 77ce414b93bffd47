/*
 * Drags an action card view under the pointer with the same record, reparent, follow and
 * return-to-dock flow as the instance controller. Here the hit plane passes through the card
 * perpendicular to its up axis. Depth is not fixed: it is pulled toward the camera in proportion
 * to the ray distance. A canceled drop that needs a drop zone tweens the card back and re-enables
 * drag on completion. Without a drop zone it simply stays draggable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class ActionCardUIController : ActionCardBaseUIController<OBDALIA.NBAEngine.Models.ActionCard>
{
	private Vector3			_initialDragOffset;
	private Transform		_originalParent;
	private Vector3			_originalPosition;
	private Vector3			_originalScale;
	private Vector3			_originalLocalPosition;
	
	/// <summary>
	/// This fraction of the ray distance is subtracted from the card's original z while dragging.
	/// It is 0.05 when reparented onto a Canvas and 0.06 otherwise.
	/// </summary>
	private float			_dragZPercentage;
	private Transform		_optionalDragLayer;
	private Vector3?		_optionalDragScale;
	
	private EventHandler	_handler;
	private bool			_destroyOnRedock = false;

	protected override void ConfigureEventHandler (EventHandler handler)
	{
		_handler = handler;
		
		// Enable drag by default
		handler.DragEnabled = true;
	}
	
	public void SetOptionalDragLayer (Transform optionalDragLayer)
	{
		_optionalDragLayer = optionalDragLayer;
	}
	
	public void SetOptionalDragScale (Vector3? optionalDragScale)
	{
		_optionalDragScale = optionalDragScale;
	}
	
	public void SetDestroyOnRedock ()
	{
		_destroyOnRedock = true;
	}
	
	public override void OnDraggingBegins(PointerEventData data)
	{
		_originalParent = View.transform.parent;
		_originalPosition = View.transform.position;
		_originalScale = View.transform.localScale;
		_originalLocalPosition = View.transform.localPosition;
		
		// If an optional drag scale part exists, set scale to that value
		if (_optionalDragScale.HasValue)
		{
			View.transform.localScale = _optionalDragScale.Value;
		}
		
		// Setup drag layer parent
        Transform parent = _optionalDragLayer != null ? _optionalDragLayer.transform : View.transform.root;
		
        // Get parent's canvas, or the given drag layer
        Canvas parentCanvas = _optionalDragLayer != null ?
            _optionalDragLayer.GetComponent<Canvas>() :
            parent.GetComponent<Canvas>();

        // Reparenting happens only if the chosen parent carries a Canvas. Without one, the card
        // keeps its hierarchy and only gets the larger depth factor.
        if (parentCanvas != null)
		{
			// Conform to optional drag layer canvas
            View.transform.SetParent(parent); // Set parent through Unity's scene hierarchy
            View.transform.SetAsLastSibling();
			_dragZPercentage = 0.05f;
		}
        else
        {
			_dragZPercentage = 0.06f;
		}
		
		AlignCardWithTouch(data);
	}
	
	public override void OnDraggingUpdate (PointerEventData data)
	{
		AlignCardWithTouch(data);
	}
	
	public override void OnDropped(PointerEventData data)
	{
		AlignCardWithTouch(data);
		
		// Re-enable drag
		_handler.DragEnabled = true;
	}
	
	/// <summary>
	/// Depth comes from the ray length to the hit point. For example, with an original z of 0, a
	/// hit distance of 1000 and a factor of 0.05, the card sits at z = -50, keeping the hit's x and
	/// y.
	/// </summary>
	private void AlignCardWithTouch (PointerEventData data)
	{
		Ray touchRay = Camera.main.ScreenPointToRay(data.position);
		Plane cardPlane = new Plane(View.transform.up, View.transform.position);
		float distance = 0;
		cardPlane.Raycast(touchRay, out distance);
		Vector3 pointingAt = touchRay.GetPoint(distance);
        View.transform.position = new Vector3(pointingAt.x, pointingAt.y, _originalPosition.z - distance * _dragZPercentage);	
	}
	
	public override void OnDropCanceled(PointerEventData data)
	{
		// Drag is disabled during the return. The tween's OnComplete restores it, and it stays off
		// if no original parent was stored.
		_handler.DragEnabled = false;
		
		if (RequiresDropZone)
		{
			// Return to dock after using the card with an invalid drop zone
			ReturnToDock();
		}
		else
		{
			// We can re-drag the card
			_handler.DragEnabled = true;
		}
	}
	
	/// <summary>
	/// Two tweens run from the card's current state: 0.15 s back to the recorded world position,
	/// then a restore of local position and sibling order; and 0.075 s back to the recorded scale.
	/// </summary>
	private void ReturnToDock ()
	{
		if (_originalParent != null)
		{
			View.transform.SetParent(_originalParent);
			float animationDuration = 0.15f;
			
			DOTween.To(	() => View.transform.position,
						x => View.transform.position = x,
						_originalPosition, animationDuration).OnComplete(() => { 
				
				View.transform.SetAsLastSibling();
				View.transform.localPosition = _originalLocalPosition;
				_handler.DragEnabled = true;
				
				// The flag set by SetDestroyOnRedock makes the card destroy itself only after it
				// has visibly returned.
				if(this._destroyOnRedock)
				{
					Destroy();
				}
			});
			
			DOTween.To(() => View.transform.localScale,
						x => View.transform.localScale = x, 
						_originalScale, animationDuration * 0.5f).OnComplete(() => {
				
							View.transform.localScale = _originalScale;
			});
		}
	}
}
