using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OBDALIA.Utils;

public class VerifyingPurchasePopup : BaseView<VerifyingPurchasePopupData, bool>
{
	public TextMeshProUGUI Text;
	public Image LoadingIndicator;

	private float _timeStarted;
	/// <summary>
	/// The timer starts in Configure, so the popup fails on its own after 10 seconds of real time,
	/// regardless of time scale.
	/// </summary>
	private float _timeoutSeconds = 10f;

	public override void Configure(VerifyingPurchasePopupData data)
	{
		base.Configure(data);

		var mainDialogRect = this.transform as RectTransform;
        mainDialogRect.offsetMin = Vector2.zero;
        mainDialogRect.offsetMax = Vector2.zero;
        mainDialogRect.transform.localScale = Vector3.one;
        _timeStarted = Time.realtimeSinceStartup;
	}

	private void Start()
	{
		StartCoroutine(AnimateLoadingIndicator());
	}

	private IEnumerator AnimateLoadingIndicator()
	{
		while (true)
		{
			// The rotation step uses the fixed timestep rather than the frame time, so spin speed
			// depends on frame rate.
			float zRotation = -Time.fixedDeltaTime * 360f;
			LoadingIndicator.transform.Rotate(0, 0, zRotation);
			yield return null;

			// The timeout is checked after the yield, so the indicator always turns at least once
			// before a failure closes the popup.
			if (Time.realtimeSinceStartup - _timeStarted >= _timeoutSeconds)
			{
				OnFailure();
				yield break;
			}
		}
	}

	private void OnSuccess()
	{
		this._result = true;
		Close();
	}

	private void OnFailure()
	{
		this._result = false;
		Close();
	}

	/// <summary>
    /// Fires just before the view appears on screen.
    /// </summary>
    /// <param name="firstAppearance">If this is the first time the view has been on screen</param>
    public override void OnDisplay(bool firstAppearance)
    {
    }

    /// <summary>
    /// Fired just before the view is removed from the scene, or deactived if it is part of the PopupManager set
    /// </summary>
    public override void WillDestroy()
    {
    }
}

public class VerifyingPurchasePopupData
{
}
