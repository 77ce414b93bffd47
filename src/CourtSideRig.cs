using System.Collections.Generic;
using TC;
using UnityEngine;


/// <summary>
/// Places five faceoff spots on an arc in front of the hoop and works out camera poses aimed at
/// them. OnValidate rebuilds the spots whenever the inspector changes.
/// GetCameraTransformDataForIndex needs that list to be built and an index from 0 to 4.
/// </summary>
public class CourtSideRig : MonoBehaviour
{
	public Transform HoopPosition;
	public Transform FocalPosition;
	public Transform InitialCameraPosition;
	public bool SwapCameraPosition;

	public List<Vector3> FaceoffLocations;
	public float AngleSpread = 90f;
	public float FaceoffDistance = 6f;
	public float CameraDistance = 12f;
	public float FaceoffHeight = 1f;
	public float CameraFocusHeight = 1f;

	[Range(0, 4)]
	public int ActiveFaceoff = -1;


	public void UpdateFaceoffLocations()
	{
		FaceoffLocations = new List<Vector3>();

		// The angles run evenly from -AngleSpread/2 to +AngleSpread/2 in four steps. With 90 that
		// gives -45, -22.5, 0, 22.5 and 45 degrees, each FaceoffDistance away in the hoop's local
		// frame, with the height forced to FaceoffHeight.
		float start = -AngleSpread * 0.5f;
		float delta = AngleSpread / 4f;
		for (int i = 0; i < 5; ++i)
		{
			float angle = (start + (delta * i)) * Mathf.Deg2Rad;
			float x = Mathf.Sin(angle) * FaceoffDistance;
			float z = Mathf.Cos(angle) * FaceoffDistance;
			var position = HoopPosition.position + (HoopPosition.rotation * new Vector3(x, 0f, z));
			position.y = FaceoffHeight;
			FaceoffLocations.Add(position);
		}

		if (!SwapCameraPosition)
		{
			// if they're swapped, TL->BR is correct, otherwise we fake it with an array flip
			FaceoffLocations.Reverse();
		}
	}


	public TransformData GetCameraTransformDataForIndex(int faceoffIndex)
	{
		var data = new TransformData();
		// When no FocalPosition is assigned, the focus falls back to the hoop position raised to
		// CameraFocusHeight.
		var cameraSpot = !FocalPosition ? this.GetCameraFocusPosition() : FocalPosition.position;
		var faceoffSpot = this.FaceoffLocations[faceoffIndex];
		var forwardDir = (faceoffSpot - cameraSpot).normalized;

		// When swapped, the camera sits at the focus and looks at the spot. Otherwise it is placed
		// CameraDistance along the direction from the focus to the spot, and looks back at the
		// focus.
		if (SwapCameraPosition)
		{
			data.WorldPosition = cameraSpot;
			var q = Quaternion.LookRotation(forwardDir);
			data.EulerAngles = q.eulerAngles;
			data.LocalScale = Vector3.one;
		}
		else
		{
			data.WorldPosition = cameraSpot + (forwardDir * this.CameraDistance);
			data.EulerAngles = Quaternion.LookRotation(cameraSpot - data.WorldPosition).eulerAngles;
			data.LocalScale = Vector3.one;
		}
		return data;
	}


	public Vector3 GetCameraFocusPosition()
	{
		return HoopPosition.position.SetY(this.CameraFocusHeight);
	}


	protected void OnValidate()
	{
		this.UpdateFaceoffLocations();
	}


	protected void OnDrawGizmos()
	{
		if (FaceoffLocations == null)
		{
			return;
		}

		foreach (Vector3 position in FaceoffLocations)
		{
			Gizmos.DrawWireSphere(position, 0.5f);
		}
	}
}
