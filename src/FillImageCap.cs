/*
 * Keeps this Image at the point where the parent Image's fill ends, moving it only when fillAmount
 * changes. It turns itself off if the parent has no Image. The parent's width is read once in
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FillImageCap : MonoBehaviour
{
	private Image _capImage;

	private Image _parentImage;

	private float _lastFillAmount;

	private float _parentImageWidth;

	private void Start()
	{
		_capImage = GetComponent<Image>();
		_parentImage = base.transform.parent.GetComponent<Image>();
		if (null == _parentImage)
		{
			Debug.LogError("Parent does not have an Image component.");
			base.enabled = false;
		}
		else
		{
			_lastFillAmount = _parentImage.fillAmount;
			_parentImageWidth = _parentImage.rectTransform.rect.width;
			UpdateCap();
		}
	}

	private void UpdateCap()
	{
		_lastFillAmount = _parentImage.fillAmount;
		Vector3 localPosition = _capImage.transform.localPosition;
		// Example: parent width 400 and fillAmount 0.25 give local x = 100, measured from the
		// parent's pivot.
		localPosition.x = _parentImageWidth * _lastFillAmount;
		_capImage.transform.localPosition = localPosition;
	}

	private void Update()
	{
		if (_parentImage.fillAmount != _lastFillAmount)
		{
			UpdateCap();
		}
	}
}
