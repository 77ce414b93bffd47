/*
 * Controls a runtime action card in the hand, reacting to drags only when its view is of type
 * Diamond. During the OpenIsolation phase the card follows the pointer on its own plane as seen by
 * the action camera, keeping the grab offset, and records horizontal movement. A coroutine started
 * in Bind uses that movement to tilt the card while it is dragged. A drop above a height threshold
 * takes the card from the hand, tweens it between the two meters, plays it and dissolves it;
 * otherwise the hand is redrawn.
 */
using System.Collections;
using TC;
using UnityEngine;
using UnityEngine.EventSystems;

public class RActionCardInstanceUIController : ActionCardBaseUIController<OBDALIA.NBAEngine.Runtime.RActionCardInstance>
{
    private static float TOSS_VELOCITY_THRESHOLD = 1500f; // Positive pixels per second
    private static float TOSS_VELOCITY_CHECK_DISTANCE = 100f; // Positive pixels of distance
	
	private static float MAX_CARD_ROTATION = 30f; // World euler degrees
	private static float DRAG_DELTA_ROTATION_MOD = 1f; // Amount of rotation for each pixel
	
	Vector3	_dragOffset;
    Camera	_actionCamera;
    float	_lastDragDelta;

	/// <summary>
	/// Sends this card's runtime data to the local user's game controller to be played.
	/// </summary>
	public void Play ()
	{
		UserGameController.Local.PlayCard(CardData);
	}

	public override void OnDraggingBegins (PointerEventData data)
	{
		if (this.View.ViewType != CardViewType.Diamond)
		{
			return;
		}
		
		// Stores the offset between the card and the grabbed point, so the card does not jump to
		// center on the pointer.
		_dragOffset = View.transform.position - GetViewPosFromScreenPos(data.position);
	}

	public override void OnDraggingUpdate (PointerEventData data)
	{
		if (this.View.ViewType != CardViewType.Diamond)
		{
			return;
		}
		
        // Outside OpenIsolation the card is not moved. The hand is redrawn, which lays the card
        // out again.
        if (StateHandler.Instance.State.Phase != OBDALIA.NBAEngine.Models.GamePhase.OpenIsolation)
        {
			GameUI.Instance.CardHand.Redraw();
            return;
        }

        Vector3 pos = GetViewPosFromScreenPos(data.position) + _dragOffset;
        // Horizontal movement since the last frame in world units. UpdateRotation turns it into a
        // tilt.
        _lastDragDelta = pos.x - View.transform.position.x;
        // Z is forced to -50 whatever the plane hit's depth.
        this.View.transform.position = pos.SetZ(-50f);
    }
	
	public override void OnDropCanceled (PointerEventData data)
	{
		if (this.View.ViewType != CardViewType.Diamond)
		{
			return;
		}
		
        GameUI.Instance.CardHand.Redraw();
	}

    private IEnumerator UpdateRotation ()
    {
        while (true)
        {
            if (Dragger.Instance.IsDragging(this))
            {
				// One degree per unit of movement, capped at ±30. For example, a delta of 12
				// targets 12°, and a delta of 45 targets 30°.
				float targetDegrees = Mathf.Clamp(_lastDragDelta * DRAG_DELTA_ROTATION_MOD, -MAX_CARD_ROTATION, MAX_CARD_ROTATION);
				this.View.transform
					.localRotation = Quaternion.Slerp(
						this.View.transform.localRotation,
						Quaternion.Euler(0, targetDegrees, 0), Time.deltaTime * 10f);
                // Clearing the delta makes the card ease back toward 0° on frames without new
                // horizontal movement.
                _lastDragDelta = 0f;
            }

            yield return null;
        }
    }
	
	Vector3 GetViewPosFromScreenPos (Vector2 screenPos)
	{
		// Uses the camera tagged ActionCardCamera that Bind looked up. The hit plane passes
		// through the card perpendicular to its up axis.
		Ray touchRay = _actionCamera.ScreenPointToRay(screenPos);
		Plane cardPlane = new Plane(View.transform.up, View.transform.position);
		float distance = 0;
		cardPlane.Raycast(touchRay, out distance);
		Vector3 pointingAt = touchRay.GetPoint(distance);
		return pointingAt;
	}

	public override void OnDropped (PointerEventData data)
	{
		// The drop counts only while drag is enabled on the view.
		if (this.View.Events.DragEnabled)
		{
            // Only a card released above y = -100 is activated. The hand is redrawn in both cases.
            if (this.View.transform.position.y > -100f)
            {
                GameUI.Instance.CardHand.RemoveItem(View);
                View.StartCoroutine(ActivateCard());
            }

            GameUI.Instance.CardHand.Redraw();
		}
	}
    protected override void ConfigureEventHandler (EventHandler handler)
    {
        handler.SingleTap += OnSingleTap;
    }
	
	public override void Bind(OBDALIA.NBAEngine.Runtime.RActionCardInstance cardData, CardViewType viewType) {
		
		base.Bind(cardData, viewType);
		
		// If no object carries this tag, _actionCamera stays unset and later screen-to-plane
		// conversions have no camera.
		GameObject camGO = GameObject.FindGameObjectWithTag("ActionCardCamera");
		
		if (camGO != null)
		{
			 _actionCamera = camGO.GetComponent<Camera>();
		}
		
		// The tilt coroutine runs on the view for the view's lifetime, and is started once per
		// Bind.
		View.StartCoroutine(UpdateRotation());
	}
	
	IEnumerator ActivateCard ()
	{
        GameUI.Instance.ShotClock.StopClock();

        var dest = new TransformData();
        // The target is the midpoint of the two meters, raised 140 units. For example, meters at
        // (0,0,0) and (200,0,0) give (100,140,0).
        dest.WorldPosition = ((GameUI.Instance.LocalMeter.transform.position + GameUI.Instance.RemoteMeter.transform.position) * 0.5f) + new Vector3(0f, 140f, 0f);
        // Turns the card to 270° about x as it travels.
        dest.EulerAngles = new Vector3(90f * 3f, 0f, 0f);
        dest.LocalScale = Vector3.one;
		
		// The card is played only after the 0.25 s move finishes, and the dissolve starts after
		// that.
		yield return View.transform.TweenToTransform(dest, 0.25f);
        Play();
		
		RPlayerCardInstanceUIController target = null;
        
        CardDissolveRig rig = ObjMgr.Instance.InstantiateFromResources<CardDissolveRig>("Prefabs/CardEffects/CardDissolveRig");
        rig.transform.SetParent(View.transform.parent,false);
        // The dissolve rig sits beside the card under the same parent and receives no target card.
        rig.Dissolve(this,target);
	}
	
	void DestroyView ()
	{
		ObjMgr.Instance.Destroy(View.gameObject, 1f);
	}
	
	void OnSingleTap (EventHandler handler, PointerEventData data)
	{
	}
	
	/// <summary>
	/// False lets OnDropCanceled and other drop logic treat this card as usable without a drop
	/// zone.
	/// </summary>
	public override bool RequiresDropZone {
		get {
			return false;
		}
	}
}
