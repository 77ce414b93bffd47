/*
 * When this object has a Canvas and its parent or any ancestor also has one, it removes its own
 * Canvas so it renders under the outer one. It also renames itself and re-runs the disable/enable
 * cycle.
 */
using UnityEngine;

public class CanvasHighlander : MonoBehaviour
{
	public void Awake()
	{
		ThereCanBeOnlyOne();
	}

	private void ThereCanBeOnlyOne()
	{
		Canvas component = base.gameObject.GetComponent<Canvas>();
		if (component != null)
		{
			Canvas componentInParent = (base.transform.parent != null) ? base.transform.parent.GetComponentInParent<Canvas>() : null;
			if (componentInParent != null)
			{
				component.gameObject.name = "Canvas Standin";
				// DestroyImmediate removes the Canvas now rather than at frame end, before the
				// toggle below.
				Object.DestroyImmediate(component);
				base.gameObject.SetActive(false);
				base.gameObject.SetActive(true);
			}
		}
	}
}
