/*
 * Counts frames and elapsed deltaTime, and each time a full second builds up writes frames per
 * second, with one decimal, to the TextMeshPro label on this object.
 */
using TMPro;
using UnityEngine;

public class FPS : MonoBehaviour
{
	private TextMeshProUGUI _label;

	private int _frameCount;

	private float _time;

	protected void Start()
	{
		_label = GetComponent<TextMeshProUGUI>();
	}

	protected void Update()
	{
		_frameCount++;
		_time += Time.deltaTime;
		if (_time >= 1f)
		{
			_label.text = $"{(float)_frameCount / _time:0.0}";
			_frameCount = 0;
			// Subtracting keeps the overshoot. Example: 61 frames over 1.02 s shows "59.8" and
			// leaves 0.02.
			_time -= 1f;
		}
	}
}
