using System.Collections;
using DG.Tweening;
using UnityEngine;
using OBDALIA.ObjectRegistry;


public class CardDissolveRig : MonoBehaviour
{
	public Transform Destination;
	public Texture2D[] OverlayFrames;
	public Texture2D[] MaskFrames;
	public Vector3[] FrameOffset;
	public float Speed = 2f;
	public float SkipDistance = 4f;
	public float Delay = 1f;
	public Camera RenderCamera;
	public Transform Container;
	public Renderer Overlay;
	public Renderer Mask;
	public int Framerate = 10;

	private Vector3 _baseOffset;


	/// <summary>
	/// Turns an action card's view into a frame-by-frame dissolve. The card is rendered once by
	/// RenderCamera, then hidden, and overlay and mask textures step through frames at Framerate.
	/// When there is a target, the rig turns toward the target's position mapped onto the UI canvas
	/// and moves there at Speed. It then plays fade frames and destroys itself. Frames 0 to 13 are
	/// used, so every frame array needs at least 14 entries.
	/// </summary>
	public YieldInstruction Dissolve(RActionCardInstanceUIController card, RPlayerCardInstanceUIController target)
	{
		return StartCoroutine(DissolveCo(card, target));
	}


	protected void Awake()
	{
		// Captured once, so each frame's offset is added to the container's starting position
		// instead of piling up.
		_baseOffset = Container.transform.localPosition;
	}


	private IEnumerator DissolveCo(RActionCardInstanceUIController card, RPlayerCardInstanceUIController target)
	{
		// render the card
		var wait = new WaitForSeconds(1f / Framerate);
		transform.position = card.View.transform.position;
		Container.gameObject.SetActive(false);
		// Detaching the card view keeps it at its world position while the rig takes over.
		card.View.transform.SetParent(null);
		yield return new WaitForSeconds(Delay);
		RenderCard(card.View.transform);
		SetFrame(0);
		card.View.gameObject.SetActive(false);
		Container.gameObject.SetActive(true);

		var audioMgr = Registry.Find<AudioManager>();

		audioMgr.PlaySound(AudioSourceEnum.MAGENTAENERGY);

		// Frames 1 to 7 play the dissolve in place, one frame every 1/Framerate seconds (0.1 s at
		// the default of 10).
		for (int f = 1; f < 8; ++f)
		{
			SetFrame(f);
			yield return wait;
		}

		// target driven launch path derivation
		if (target != null)
		{
			// this is the source i worked from
			// http://answers.unity3d.com/questions/799616/unity-46-beta-19-how-to-convert-from-world-space-t.html
			var screenCoords = Camera.main.WorldToViewportPoint(target.View.transform.position);
			var uiCanvas = GameUI.Instance.GetComponent<Canvas>();
			// Viewport coordinates (0..1) are centred by subtracting 0.5 and scaled by the canvas
			// pixel size, then added to the canvas position. For example, x = 0.75 on a
			// 1920-pixel-wide canvas lands 480 units to the right.
			var moveTo = uiCanvas.transform.position + new Vector3((screenCoords.x - 0.5f) * uiCanvas.pixelRect.width, (screenCoords.y - 0.5f) * uiCanvas.pixelRect.height, 0f);
			Debug.Log(target.View.transform.position + " " + screenCoords + "  " + moveTo);

			// lookDir points from the target back to the rig, so subtracting it below moves the
			// rig SkipDistance units toward the target.
			var lookDir = (transform.position - moveTo).normalized;

			SetFrame(8);
			transform.rotation = Quaternion.LookRotation(lookDir, Vector3.up);
			yield return wait;

			SetFrame(9);
			transform.position -= (lookDir * this.SkipDistance);
			yield return wait;

			// SetSpeedBased makes Speed mean units per second rather than a duration, so far
			// targets take longer.
			yield return transform.DOMove(moveTo, Speed).SetEase(Ease.Linear).SetSpeedBased(true).WaitForCompletion();
		}

		// play fade out detail frames
		for (int f = 10; f < 14; ++f)
		{
			SetFrame(f);
			yield return wait;
		}

		ObjMgr.Instance.Destroy(gameObject);
	}


	private void RenderCard(Transform target)
	{
		var bounds = ModelUtil.GetModelBounds(target, false);
		// The camera sits 10 units toward -Z from the card's bounds centre and faces it; a single
		// Render call captures the card as it is now.
		RenderCamera.transform.position = bounds.center + new Vector3(0f, 0f, -10f);
		RenderCamera.transform.LookAt(bounds.center);
		RenderCamera.Render();
	}


	private void SetFrame(int frame)
	{
		Overlay.material.mainTexture = OverlayFrames[frame];
		Mask.material.SetTexture("_AlphaTex", MaskFrames[frame]);
		Container.localPosition = _baseOffset + FrameOffset[frame];
	}
}
