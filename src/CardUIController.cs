/*
 * Generic base for card controllers. Bind stores the card data, instantiates a view prefab whose
 * path a subclass supplies, attaches a new EventHandler, lets the subclass configure it, and
 * registers the controller with Dragger. Transform helpers for move, scale and rotate first stop
 * any running iTween of the same kind on this view, so a new tween or an instant set is not
 * overwritten by an older one. Drag hooks default to remembering the position at drag start and
 * snapping back there on a canceled drop. By default a drop zone is required.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class CardUIController<TCardData, TCardView, TViewData> : ICardUIController, IDraggable, IBindableCardUIController<TCardData, TCardView, TViewData>
	where TCardData : TViewData
	where TCardView : CardView<TViewData>
	where TViewData : OBDALIA.NBAEngine.Models.ICardData
{
	/// <summary>
	/// Tween names are one of these prefixes joined with the view's instance ID, so each view has
	/// its own stoppable move, scale and rotation tween.
	/// </summary>
	private const string	MOVE_TWEEN_PREFIX 			= "MoveCardTween";
	private const string	SCALE_TWEEN_PREFIX 			= "ScaleCardTween";	
	private const string	ROTATION_TWEEN_PREFIX 		= "RotationTween";
	
	private Vector3 _originalDragPosition;
	
	public TCardData CardData { get; private set; }
	public TCardView View { get; private set; }
	public CardViewType CardViewType { get; private set; }
	public EventHandler Events { get { return View.Events; } }
	public Transform ViewTransform { get { return this.View.transform; } }
	public GameObject ViewContents { get { return View.GameObjectContents; } }
	
    public Vector3 Position {
        get { return View.transform.position; }
    }
    
	/// <summary>
	/// The order matters: the view must exist before the EventHandler is added to it.
	/// ConfigureEventHandler runs only after View.Events is set, and registration with Dragger
	/// comes last, once the controller is fully set up.
	/// </summary>
	public virtual void Bind (TCardData cardData, CardViewType viewType)
	{
		CardData = cardData;
		this.CardViewType = viewType;
		View = CreateView(cardData, viewType);
		View.Events = View.gameObject.AddComponent<EventHandler>();
		ConfigureEventHandler(View.Events);
		Dragger.Instance.Register(this);
	}
	
	public virtual void Rebind ()
	{
		View.Bind(CardData, true);
	}
	
	public virtual void Rebind (TCardData cardData)
	{
        CardData = cardData;
		View.Bind(cardData, false);
	}
	
	protected virtual TCardView CreateView (TCardData cardData, CardViewType viewType)
	{
		// The prefab path comes from the subclass for this view type. The resulting object must
		// carry a TCardView component.
		GameObject go = ObjMgr.Instance.InstantiateFromResources(GetPrefabPath(viewType));
		TCardView cardView = go.GetComponent<TCardView>();
		cardView.ViewType = viewType;
        cardView.Bind(cardData, false);
		return cardView;
	}
	
	protected virtual void ConfigureEventHandler (EventHandler handler)
	{
	}
	
	protected abstract string GetPrefabPath (CardViewType type);
	
	public void SetParent (Transform parent)
	{
        View.gameObject.transform.SetParent(parent);
	}
	
	public void Show ()
	{
		View.GameObjectContents.SetActive(true);
	}
	
	public void Hide ()
	{
		View.GameObjectContents.SetActive(false);
	}
	
	public virtual void Destroy ()
	{
		// Destroys the view's GameObject through ObjMgr if a view exists. The controller keeps its
		// View reference afterwards.
		if (View != null && View.gameObject != null) {
			ObjMgr.Instance.Destroy(View.gameObject);
		}
	}
	
	public void EnableUIEvents (bool value)
	{			
		// Inverts the flag: passing true clears DisableAll on the view's handler, and passing
		// false sets it.
		Events.DisableAll = !value;
	}
	
	public void SetPosition (Vector3 position, bool isLocal = false)
	{
		// Stops any running move tween first so it cannot drag the card away from the position set
		// here.
		iTween.StopByName(MOVE_TWEEN_PREFIX + View.GetInstanceID());
		
		if (isLocal)
			View.transform.localPosition = position;
		else
			View.transform.position = position;
	}
	
	public void SetScale (Vector3 scale)
	{
		iTween.StopByName(SCALE_TWEEN_PREFIX + View.GetInstanceID());
		
		View.transform.localScale = scale;
	}
	
	public void ScaleTo (Vector3 v, float duration, iTween.EaseType easing = iTween.EaseType.linear, bool isLocal = true)
	{
		iTween.StopByName(SCALE_TWEEN_PREFIX + View.GetInstanceID());
		
		// A zero duration applies the scale immediately, and then isLocal is ignored because
		// localScale is always set.
		if (duration == 0)
		{			
			View.gameObject.transform.localScale = v;
		}
		else
		{
			iTween.ScaleTo(View.gameObject, iTween.Hash(
				"name", 		SCALE_TWEEN_PREFIX + View.GetInstanceID(),
				"scale", 		v,
				"islocal",		isLocal,
				"time", 		duration,
				"easetype", 	easing
			));
		}
	}
	
	public void MoveTo (Vector3 v, float duration, iTween.EaseType easing = iTween.EaseType.linear, bool isLocal = true)
	{			
		iTween.StopByName(MOVE_TWEEN_PREFIX + View.GetInstanceID());
		
		// With zero duration the position is set at once, in local or world space per isLocal,
		// after any move tween has been stopped.
		if (duration == 0)
		{			
			if (isLocal)
				View.gameObject.transform.localPosition = v;
			else
				View.gameObject.transform.position = v;
		}
		else
		{
			iTween.MoveTo(View.gameObject, iTween.Hash(
				"name", 		MOVE_TWEEN_PREFIX + View.GetInstanceID(),
				"position", 	v,
				"islocal",		isLocal,
				"time", 		duration,
				"easetype", 	easing
			));
		}
	}
	
	
	/// <summary>
	/// Mirrors MoveTo for Euler angles, under its own tween name so rotation and movement can run
	/// at the same time.
	/// </summary>
	public void RotateTo (Vector3 v, float duration, iTween.EaseType easing = iTween.EaseType.linear, bool isLocal = true)
	{
		iTween.StopByName(ROTATION_TWEEN_PREFIX + View.GetInstanceID());
		
		if (duration == 0)
		{			
			if (isLocal)
				View.gameObject.transform.localEulerAngles = v;
			else
				View.gameObject.transform.eulerAngles = v;
		}
		else
		{
			iTween.RotateTo(View.gameObject, iTween.Hash(
				"name", 		ROTATION_TWEEN_PREFIX + View.GetInstanceID(),
				"rotation", 	v,
				"islocal",		isLocal,
				"time", 		duration,
				"easetype", 	easing
			));
		}
	}
	
	public void StretchHorizontally ()
	{
		// Does nothing when the view has no RectTransform.
		RectTransform rectTransform = this.View.GetComponent<RectTransform>();

		if(rectTransform != null)
			RectTransformResizer.StretchWidthToParent(rectTransform);
	}
	
	public void SetViewHeight (float height)
	{
		// Keeps the current width and replaces only the height. This needs a RectTransform on the
		// view.
		RectTransform rectTransform = this.View.GetComponent<RectTransform>();

		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
	}
	
	public void EnableGlowEffect (ViewDynamics.CardViewGlowEffects effect)
	{
		ViewDynamics.EnableGlowEffect(View, effect);
	}
	
	public void EnableGlowEffect (ViewDynamics.CardViewGlowEffects effect, Color colorTint)
	{
		ViewDynamics.EnableGlowEffect(View, effect, colorTint);
	}

	public virtual void OnDraggingBegins (PointerEventData data)
    {
        // This position is what OnDropCanceled restores by default.
        _originalDragPosition = View.transform.position;
	}
	
	public virtual void OnDraggingUpdate (PointerEventData data)
	{
	}
	
	public virtual void OnDropped (PointerEventData data)
	{
	}
	
    public virtual void OnDropped (PointerEventData data, IDropZone dropZone)
    {
    }
	
	public virtual void OnDropCanceled (PointerEventData data)
	{
		// The default cancel is an instant snap back with no tween.
		View.transform.position = _originalDragPosition;
	}
	
	/// <summary>
	/// Subclasses return false to mark that they accept a drop without a drop zone.
	/// </summary>
	public virtual bool RequiresDropZone {
		get {
			return true;
		}
	}
}
