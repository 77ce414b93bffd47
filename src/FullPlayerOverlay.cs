/*
 * Drives an overlay from one AnimProgress slider, also in edit mode. Each frame lerps the stat
 * diamond from its position captured at enable time toward StatDiamondDest. The canvas group alpha
 * follows the same 0 to 1 value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using OBDALIA.CCGEngine.Runtime;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Messages;
using TMPro;


[ExecuteInEditMode]
public class FullPlayerOverlay : MonoBehaviour {
	public Transform StatDiamond;
	public Vector3 StatDiamondDest;

	public Transform Meters;
	public Vector3 MetersDest;

	private Vector3 _statDiamondOrigin;
	private Vector3 _meteresOrigin;

	private CanvasGroup _cg;
	[Range(0f, 1f)]
	public float AnimProgress;


	protected void Update()
	{
		StatDiamond.localPosition = Vector3.Lerp(_statDiamondOrigin, StatDiamondDest, AnimProgress);
		_cg.alpha = AnimProgress;

	}

	protected void OnEnable()
	{
		// The origin is recaptured on every enable, so whatever position the diamond has then
		// becomes the lerp start.
		_statDiamondOrigin = StatDiamond.localPosition;

		_cg = GetComponent<CanvasGroup>();
	}
}
