using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectSnap : MonoBehaviour, IEventSystemHandler, IDragHandler, IEndDragHandler {

	public int screens = 1;			// How many screens or pages are there within the content (steps)?
	public float snapSpeed = 10;	// How quickly should it lerp towards its target position?
	public float inertiaCutoffMagnitude = 800; // How quickly does the scroller have to be scrolling before it will default to the next screen?
	public bool snapInH = true;
	public event Action< int > OnTargetChanged;

	public int TargetScreen
	{
		get{ return _targetScreen; }
		private set
		{
			// The assignment runs inside the comparison, so the event fires only when the value
			// actually changes.
			if( _targetScreen != ( _targetScreen = value ) && OnTargetChanged != null )
				OnTargetChanged( _targetScreen );
		}
	}
	
	private float[]		points;						// Stores the Horizontal positions of each screen page, calculated from # of screens
	private float		stepSize;					// Size of each step from point to point
	private ScrollRect 	scroll;	// Reference to our scroll rect component

	private bool LerpH; 			// Should we be lerping horizontally?
	private float targetH; 		// What is our target horizontal position?
	private bool dragInit = true;	// Is this the first frame we're dragging it?
	private int _targetScreen;
	private int dragStartNearest;

	// UnityEngine Functions
	// ----------------------------------------

	// On loading this, calculate the step size and create/position our target points
	void Start () {
		// Setup scroll rect
		scroll = gameObject.GetComponent <ScrollRect> ();
		scroll.inertia = true;
		
		// Calculate step size, if more than one screen
		if( screens > 1 )
		{
			points = new float [screens] ;									
			
			// Points are normalized positions from 0 to 1, so a single screen would divide by zero
			// and is handled apart.
			stepSize = 1f / ( screens - 1 ); 	// eg. 5 screens = 0 , 0.25 , 0.5 , 0.75 ,  1
			for( int i = 0; i < screens; i++ )
			{
				points[ i ] = i * stepSize;	// Fill out our target points, for later use
			}
		}
		else
		{
			points = new float [1] ;
			points[ 0 ] = 0f;	// By default just the one point, the start of the content
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		if( LerpH )
		{
			// Exponential easing: each frame covers a fraction snapSpeed*deltaTime of the
			// remaining gap.
			scroll.horizontalNormalizedPosition	= Mathf.Lerp( scroll.horizontalNormalizedPosition, targetH, snapSpeed * Time.deltaTime );
			
			// If sufficiently lerped, finish lerping (LerpH)
			if( Mathf.Approximately ( scroll.horizontalNormalizedPosition, targetH ) ) LerpH = false;
		}
	}

	#region IEventSystemHandler

	public void OnEndDrag(PointerEventData eventData)
	{
		int nearest = FindNearest( scroll.horizontalNormalizedPosition );
		TargetScreen = nearest;

		// Check whether we are hard stopping
		if( nearest == dragStartNearest ) // If weren't released on a new screen
		{		
			if( scroll.velocity.sqrMagnitude > inertiaCutoffMagnitude * inertiaCutoffMagnitude )
			{	// If the velocity was high enough
				// Negative x velocity moves to the next page; positive above 1 moves back; values
				// from 0 to 1 leave it unchanged.
				if( scroll.velocity.x < 0f ) 
					nearest = dragStartNearest + 1;
				else if( scroll.velocity.x > 1f )
					nearest = dragStartNearest - 1;

				// The page index is clamped so flicking past either end stays on the first or last
				// page.
				nearest = Mathf.Clamp( nearest, 0, points.Length - 1 );// Clamp value between 0 and # of screens
				TargetScreen = nearest;
			}
		}

		// No snap happens when resting exactly at 0 or 1, leaving the edges to the ScrollRect
		// itself.
		if(  scroll.horizontal && snapInH && scroll.horizontalNormalizedPosition > 0 && scroll.horizontalNormalizedPosition < 1 ) // If we should be moving ourselves
		{
			targetH		= points[nearest]; 	// Set new target
			LerpH		= true;				// Begin lerping to correct position
		}
		
		dragInit = true;				// Ready for next drag to init vars
	}

	public void OnDrag(PointerEventData eventData)
	{
		if( dragInit ) // If this is the first drag, remind us where we started
		{
			dragStartNearest = FindNearest( scroll.horizontalNormalizedPosition );
			TargetScreen = dragStartNearest;
			dragInit = false;
		}
		
		// Cancel lerping, we are manually setting it
		LerpH 		= false;
	}

	#endregion

	#region Private methods

	// Searches through our targets to find which point is nearest our ScrollRect's current position
	private int FindNearest( float f ) {
		float distance = float.PositiveInfinity;
		int output = 0;
		for( int i = 0; i < points.Length; i++ )
		{
			// Strict less-than means ties go to the lower index.
			if( Mathf.Abs(points[i] - f) < distance )
			{
				distance = Mathf.Abs(points[i] - f);
				output = i;
			}
		}
		
		return output;
	}

	#endregion

	#region Public methods

	public void SnapToTarget( int screen )
	{
		// Negative indices are not rejected and would throw.
		if( screen >= points.Length ) return;
		
		targetH = points[screen];
		TargetScreen = screen;	// Set new target
		LerpH = true;
	}

	#endregion
}
