/*
 * Lists SystemInfo's static properties by reflection, skipping any whose name starts with a listed
 * prefix, then adds the screen resolution and writes the result into Text. Start fills it once;
 * calling UpdateDisplay again refreshes it.
 */
using System;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;

public class DebugDisplay : MonoBehaviour
{
	public TextMeshProUGUI Text;

	public void UpdateDisplay()
	{
		string[] skippedPrefixes = new string[10]
		{
			"support",
			"deviceUniqueIdentifier",
			"deviceName",
			"graphicsPixel",
			"npot",
			"graphicsDeviceID",
			"graphicsDeviceVendorID",
			"graphicsShader",
			"max",
			"deviceType"
		};
		StringBuilder stringBuilder = new StringBuilder();
		PropertyInfo[] properties = typeof(SystemInfo).GetProperties();
		foreach (PropertyInfo propertyInfo in properties)
		{
			bool shown = true;
			foreach (string prefix in skippedPrefixes)
			{
				// The check is case-sensitive. "support" skips every property named supports...,
				// and "max" skips the max... limits.
				if (propertyInfo.Name.StartsWith(prefix))
				{
					shown = false;
					break;
				}
			}
			if (shown)
			{
				// Null targets work because SystemInfo's properties are static. Null values are
				// left out.
				object value = propertyInfo.GetValue(null, null);
				if (value != null)
				{
					AddLine(stringBuilder, propertyInfo.Name, value.ToString());
				}
			}
		}
		AddLine(stringBuilder, "Resolution", $"{Screen.width}x{Screen.height}");
		Text.text = stringBuilder.ToString();
	}

	protected void Start()
	{
		UpdateDisplay();
	}

	private void AddLine(StringBuilder sb, string name, string value)
	{
		sb.Append(name);
		sb.Append(": ");
		sb.Append(value);
		// Each entry ends with a blank line.
		sb.Append("\n\n");
	}
}
