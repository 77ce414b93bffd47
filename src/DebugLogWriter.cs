/*
 * Forwards each Write(string) call to Unity's Debug.Log, so each call becomes its own log entry.
 */
using System.IO;
using System.Text;
using UnityEngine;

public class DebugLogWriter : TextWriter
{
	public override Encoding Encoding
	{
		get
		{
			return Encoding.UTF8;
		}
	}

	public override void Write(string value)
	{
		base.Write(value);
		Debug.Log(value);
	}
}
