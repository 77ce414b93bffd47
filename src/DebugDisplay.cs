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
		// Properties whose names start with any of these prefixes are skipped; matching is by
		// prefix, so one entry can hide several properties.
		string[] array = new string[10]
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
		Type typeFromHandle = typeof(SystemInfo);
		PropertyInfo[] properties = typeFromHandle.GetProperties();
		foreach (PropertyInfo propertyInfo in properties)
		{
			bool flag = true;
			string[] array2 = array;
			foreach (string value in array2)
			{
				if (propertyInfo.Name.StartsWith(value))
				{
					flag = false;
					break;
				}
			}
			if (flag)
			{
				// SystemInfo properties are static, so no instance is passed; null values are left
				// out.
				object value2 = propertyInfo.GetValue(null, null);
				if (value2 != null)
				{
					AddLine(stringBuilder, propertyInfo.Name, value2.ToString());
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
		sb.Append("\n\n");
	}
}
