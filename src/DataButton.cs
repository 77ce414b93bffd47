/*
 * Binds one data value to a ToggleButton and calls the callback with it when the toggle turns on.
 * Populate can be called again safely, because it removes its listener before re-adding it.
 */
using UnityEngine;

public class DataButton<T> : MonoBehaviour
{
	public ToggleButton ToggleButton;

	T _data;
	System.Action<T> _callback;

	void Awake()
	{
		if (null == this.ToggleButton)
		{
			this.ToggleButton = GetComponentInChildren<ToggleButton>();
		}
	}

	public void Populate(T data, System.Action<T> callback)
	{
		_data = data;
		_callback = callback;

		ToggleButton.onValueChanged.RemoveListener(OnValueChanged);
		ToggleButton.onValueChanged.AddListener(OnValueChanged);
	}

	void OnValueChanged(bool value)
	{
		if (null != _callback)
		{
			// Turning the toggle off never calls the callback.
			if (value)
			{
				_callback(_data);
			}
		}
	}
}
