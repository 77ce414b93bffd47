/*
 * Adds a sheen Image, loaded from a resources prefab, as a child and registers with the shared
 * SheenManager so it is refreshed during each sweep. It unregisters when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class Sheen : MonoBehaviour
{
	private Image _img;

	public void UpdateSheen()
	{
		// Turning the image off and back on is how the manager refreshes it on each frame of a
		// sweep.
		_img.enabled = false;
		_img.enabled = true;
	}

	protected void Start()
	{
		_img = ObjMgr.Instance.InstantiateFromResources<Image>("Prefabs/Sheen", null, Vector3.zero); //RUNTIME ALLOCATION
		_img.transform.SetParent(transform);
		_img.transform.localPosition = Vector3.zero;
		_img.transform.localScale = Vector3.one;

		RectTransform rt = _img.GetComponent<RectTransform>();
		rt.sizeDelta = Vector2.zero;
		rt.localEulerAngles = Vector3.zero;

		// Registration waits until _img exists, because the manager calls UpdateSheen on every
		// registered item.
		SheenManager.Instance.Register(this);
	}

	protected void OnDestroy()
	{
		SheenManager.Instance.Unregister(this);
	}
}
