/*
 * Gyroscope-driven parallax. Each fixed step turns the unbiased rotation rate into degrees moved
 * this frame and adds it to a per-axis tilt. That tilt is clamped to ±45 degrees and eases back to
 * zero while the device is held still. The base class hands the tilt to a subclass, which applies
 * the change since the previous step either to local position or to a RawImage's UV rectangle.
 * With ShouldScale, each subclass enlarges the object or shrinks the UV window in Awake so that
 * full travel shows no edge.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class Parallax : MonoBehaviour 
{
	protected const float MAX_DEG = 45.0f;
	protected const float TOLERANCE = 0.05f;

	protected float RESET_SPEED = 2.0f;

	[Tooltip("Reverse the direction of the effect")]
	public bool Invert = false;

	[Tooltip("Move the item left and right in response to device rotation")]
	public bool Horizontal = true;

	[Tooltip("Move the item up and down in response to device rotation")]
	public bool Vertical = true;

	[Tooltip("Scales the media being affected up to accommodate panning. Typically desired if the item takes up the full screen or has a hard edge we don't want to show.")]
	public bool ShouldScale = false;

	private Vector2 _currentRot;
	protected Vector2 _previousRotation;

	private void Start()
	{
		if(SystemInfo.supportsGyroscope)
		{
			Input.gyro.enabled = true;
		}
		else
		{
			Debug.LogWarning("Gyroscope not supported");
		}
	}

	public void FixedUpdate()
	{
		// rotationVert starts at 0 and keeps that value when Vertical is off, while rotationHoriz
		// is set in both branches.
		float rotationHoriz, rotationVert = 0;
		
		if(Horizontal)
		{
			Vector3 gyroOrientationVelocity = Input.gyro.rotationRateUnbiased;
			// A rate in radians per second becomes degrees moved this step. For example, 0.5 rad/s
			// over 0.02 s gives about 0.57 degrees.
			rotationHoriz = -gyroOrientationVelocity.y * Mathf.Rad2Deg * Time.deltaTime;
		}
		else
		{
			rotationHoriz = 0;
		}

		if(Vertical)
		{
			Vector3 gyroOrientationVelocity = Input.gyro.rotationRateUnbiased;
			rotationVert = gyroOrientationVelocity.x * Mathf.Rad2Deg * Time.deltaTime;
		}

		if(Invert)
		{
			rotationVert *= -1.0f;
			rotationHoriz *= -1.0f;
		}

		_currentRot.x = GetRotation(rotationHoriz, _currentRot.x);
		_currentRot.y = GetRotation(rotationVert, _currentRot.y);

		RotationUpdated(_currentRot);
		// This is saved after the callback so that subclasses can read the tilt from the previous
		// step and apply only the difference.
		_previousRotation = _currentRot;
	}

	/// <summary>
	/// Movement at or below 0.05 degrees counts as still, and the tilt then drifts toward zero at 2
	/// degrees per second. At 0.02 s steps that is 0.04 degrees per frame, and the tilt snaps to 0
	/// once within 0.1. Larger movement is added and clamped to ±45.
	/// </summary>
	private float GetRotation(float movement, float currentRotation)
	{
		if(Mathf.Abs(movement) <= TOLERANCE)
		{
			currentRotation += Time.deltaTime * RESET_SPEED * Mathf.Sign(-currentRotation);

			//if making pretty close to zero
			if(Mathf.Abs(currentRotation) <= .1f)
			{
				currentRotation = 0;
			}
		}
		else
		{
			currentRotation = Mathf.Clamp(currentRotation + movement, -MAX_DEG, MAX_DEG);
		}

		return currentRotation;
	}

	protected abstract void RotationUpdated(Vector2 rotation);
}

public class ParallaxByPosition : Parallax 
{
	public float UnitsPerDegree;

	private void Awake()
	{
		if(ShouldScale)
		{
			float width = GetWidth();
			// The object is widened to cover full travel both ways. With UnitsPerDegree 0.1 and
			// width 100, the target width is 45*0.1*2+100 = 109, a scale of 1.09.
			float destWidth = (MAX_DEG * UnitsPerDegree * 2) + width;
			Vector3 localScale = gameObject.transform.localScale;

			localScale *= (width > 0) ? destWidth / width : 1;

			gameObject.transform.localScale = localScale;
		}
	}

	protected override void RotationUpdated(Vector2 rotation)
	{
		// The position changes only by the delta, so the offset stays relative to wherever the
		// object started.
		Vector2 deltaRot = (rotation - _previousRotation);
		deltaRot *= UnitsPerDegree;

		Vector3 pos = transform.localPosition;
		pos.x += deltaRot.x;
		pos.y += deltaRot.y;		
		transform.localPosition = pos;
	}

	/// <summary>
	/// Width comes from the RectTransform first, then the mesh bounds, then the renderer bounds. It
	/// is 0 if none exists, and Awake then leaves the scale at 1.
	/// </summary>
	private float GetWidth()
	{
		RectTransform rect = gameObject.transform as RectTransform;

		if(rect != null)
		{
			return rect.rect.width;
		}

		MeshFilter mf = gameObject.GetComponent<MeshFilter>() as MeshFilter;

		if(mf != null)
		{
			Bounds bounds = mf.mesh.bounds;
			return bounds.size.x;
		}

		Renderer rend = gameObject.GetComponent<Renderer>() as Renderer;

		if(rend != null)
		{
			return rend.bounds.size.x;
		}

		return 0;
	}
}


[RequireComponent(typeof(RawImage))]
public class ParallaxRawImageTexture : Parallax 
{
	public float PercentPerDegree;

	private RawImage Image;

	private void Awake()
	{
		Image = GetComponent<RawImage>();

		if(ShouldScale)
		{
			Rect rect = Image.uvRect;
			// The UV window shrinks so that the margin covers ±45 degrees. With PercentPerDegree
			// 0.01, the width is 1/(1+0.9) ≈ 0.526, centred at x = y ≈ 0.237.
			float scaleTo = 1.0f / (1.0f + (MAX_DEG * PercentPerDegree * 2.0f)); // x + xp + xp = new x

			rect.width = scaleTo;
			rect.height = scaleTo;
			rect.x = 0.5f - (rect.width * 0.5f);
			rect.y = 0.5f - (rect.height * 0.5f);

			Image.uvRect = rect;
		}
	}

	protected override void RotationUpdated(Vector2 rotation)
	{
		Vector2 deltaRot = (rotation - _previousRotation);

		deltaRot *= PercentPerDegree;
		// Scaling by the current UV width makes the shift a percentage of the visible window
		// rather than of the whole texture.
		deltaRot *= Image.uvRect.width;

		if(!Invert)
		{
			deltaRot.y = deltaRot.y * -1;
		}

		Rect rect = Image.uvRect;
		rect.x += deltaRot.x;
		rect.y += deltaRot.y;
		Image.uvRect = rect;
	}

	[ExecuteInEditMode]
	private void OnValidate()
	{
		// This keeps PercentPerDegree between 0 and 1 whenever it is edited in the inspector.
		PercentPerDegree = Mathf.Clamp01(PercentPerDegree);
	}
}
