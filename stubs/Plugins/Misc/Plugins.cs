// Stand-in for small third-party pieces src names: crash reporting, the radial UI layout, and namespaces it only imports.
using UnityEngine;

namespace TC.Integrations
{
	/// <summary>Crash reporting is not rebuilt; it only says so.</summary>
	public class CrittercismInit : MonoBehaviour
	{
		void Awake() { Debug.Log("Crash reporting is not rebuilt; errors go to the log only."); }
	}
}

/// <summary>Lays out its active children on an arc: StartAngle to StartAngle + MaxAngle (degrees), at fDistance from the centre.</summary>
public class RadialLayout : MonoBehaviour
{
	public float fDistance = 100f, MaxAngle = 360f, StartAngle;

	void LateUpdate()
	{
		var children = new System.Collections.Generic.List<Transform>();
		foreach (Transform child in transform)
			if (child.gameObject.activeSelf) children.Add(child);
		float step = children.Count > 1 ? MaxAngle / (children.Count - 1) : 0f;
		for (int i = 0; i < children.Count; i++) {
			float a = (StartAngle + step * i) * System.MathF.PI / 180f;
			children[i].localPosition = new Vector3(System.MathF.Cos(a) * fDistance, System.MathF.Sin(a) * fDistance, 0f);
		}
	}
}

namespace NCMB { }

namespace I2.Loc { }

namespace SimpleJSON { }
