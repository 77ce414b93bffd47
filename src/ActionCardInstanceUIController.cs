/*
 * Drags an action card instance view under the pointer. When a drag begins it records the card's
 * parent, world position, local position and scale, optionally applies a drag scale, and moves the
 * card onto a drag layer if that layer has a Canvas. Each update and the drop then place the card
 * where a pointer ray meets the card's own plane, at a fixed z. A canceled drop either tweens the
 * card back to its recorded spot, when a drop zone is required, or leaves it draggable.
 * ReturnToDock depends on OnDraggingBegins having stored the originals first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class ActionCardInstanceUIController : ActionCardBaseUIController<OBDALIA.NBAEngine.Models.ActionCardInstance>
{
	private Vector3			_initialDragOffset;
	private Transform		_originalParent;
	private Vector3			_originalPosition;
	private Vector3			_originalScale;
	private Vector3			_originalLocalPosition;
	
	private float			_dragZ;
	private Transform		_optionalDragLayer;
	private Vector3?		_optionalDragScale;
	
	private EventHandler	_handler;
	/// <summary>
	/// Once SetDestroyOnRedock is called this stays true, and every later return-to-dock destroys
	/// the card when its position tween completes.
	/// </summary>
	private bool			_destroyOnRedock = false;

	protected override void ConfigureEventHandler (EventHandler handler)
	{
		_handler = handler;
		
		// Enable drag by default
		handler.DragEnabled = true;
	}
	
	public void SetDestroyOnRedock ()
	{
		_destroyOnRedock = true;
	}
	
	public void SetOptionalDragLayer (Transform optionalDragLayer)
	{
		_optionalDragLayer = optionalDragLayer;
	}
	
	public void SetOptionalDragScale (Vector3? optionalDragScale)
	{
		_optionalDragScale = optionalDragScale;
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
        
        // The card is reparented only when the chosen parent has a Canvas. Otherwise it stays
        // under its original parent and only the drag depth changes: z is 70 instead of 60.
        if (parentCanvas != null)
		{
			// Conform to optional drag layer canvas
            View.transform.SetParent(parent); // Set parent through Unity's scene hierarchy
            // Moving the card to the last sibling draws it above the other children of the drag
            // layer.
            View.transform.SetAsLastSibling();
			_dragZ = 60.0f;
		}
        else
        {
            _dragZ = 70.0f;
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
	/// Casts a ray from the main camera through the pointer onto the plane that passes through the
	/// card and faces along its forward axis. It keeps the hit's x and y and forces z to the depth
	/// chosen in OnDraggingBegins.
	/// </summary>
	private void AlignCardWithTouch (PointerEventData data)
	{
		Ray touchRay = Camera.main.ScreenPointToRay(data.position);
		Plane cardPlane = new Plane(View.transform.forward, View.transform.position);
		float distance = 0;
		cardPlane.Raycast(touchRay, out distance);
		Vector3 pointingAt = touchRay.GetPoint(distance);
        View.transform.position = new Vector3(pointingAt.x, pointingAt.y, _dragZ);	
	}
	
	public override void OnDropCanceled(PointerEventData data)
	{
		// Drag is switched off so the card cannot be grabbed while returning. The position tween's
		// completion turns it back on. If no original parent was recorded, ReturnToDock does
		// nothing and drag stays off.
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
	/// Reparents first, then runs two tweens from the current values: position back to the recorded
	/// world position over 0.15 s, and scale back over half that, 0.075 s.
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
				// Restoring local position after the world-position tween puts the card on its
				// exact recorded coordinates under the original parent.
				View.transform.localPosition = _originalLocalPosition;
				_handler.DragEnabled = true;
				
				if(this._destroyOnRedock)
				{
					Destroy();
				}
			});
			
			DOTween.To(() => View.transform.localScale,
						x => View.transform.localScale = x, 
						_originalScale, animationDuration * 0.5f).OnComplete(() => {
				
							// Assigning the target again on completion pins the final scale
							// exactly.
							View.transform.localScale = _originalScale;
			});
		}
	}
}
