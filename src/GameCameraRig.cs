/*
 * Parallax rig that shifts the camera's local x and y by each rotation change times UnitsPerDegree
 * and re-aims it at Target on the next Update. Reset returns it to the position captured in Awake.
 */
using UnityEngine;

public class GameCameraRig : Parallax
{
	public const float COURT_SENSITIVITY = 0.088889f;
	public const float FACEOFF_SENSITIVITY = 0.01f;
	public Camera Camera;
	public Camera TutorialCamera;
	public Transform Target;
	public float UnitsPerDegree;

	private bool _updated;
	private Vector3 _startingPos;

	public void Reset()
	{
		this.Camera.transform.localPosition = _startingPos;
	}

	private void Awake()
	{
		this._startingPos = this.Camera.transform.localPosition;

		RESET_SPEED = 1;
	}

	private void Update()
	{
		if (_updated)
		{
			this.Camera.transform.LookAt(this.Target, this.Target.up);
			_updated = false;
		}
	}

	protected override void RotationUpdated(Vector2 rotation)
	{
		// For example, a change of (2, 1) with UnitsPerDegree 0.5 moves the camera by (1, 0.5).
		var delta = rotation - _previousRotation;
		delta *= this.UnitsPerDegree;

		var pos = this.Camera.transform.localPosition;
		pos.x += delta.x;
		pos.y += delta.y;
		this.Camera.transform.localPosition = pos;

		_updated = true;
	}
}
