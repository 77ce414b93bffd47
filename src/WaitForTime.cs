/*
 * A coroutine wait that counts unscaled real time from construction, so Time.timeScale does not
 * stretch it. For example, Milliseconds(500) waits 0.5 seconds.
 */
using System.Collections;
using UnityEngine;

public class WaitForTime : IEnumerator
{
	public bool MoveNext()
	{
		float time = Time.realtimeSinceStartup;
		_seconds += (time - _last);
		_last = time;

		// Time that passes before the first MoveNext also counts toward the wait.
		return _seconds < _time;
	}

	public object Current
	{
		get { return _seconds; }
	}

	public void Reset()
	{
		_last = Time.realtimeSinceStartup;
		_seconds = 0;
	}

	private float _seconds;
	private float _time;
	private float _last;

	public WaitForTime(float seconds)
	{
		_time = seconds;
		_last = Time.realtimeSinceStartup;
	}

	public static WaitForTime Seconds(float seconds)
	{
		return new WaitForTime(seconds);
	}

	public static WaitForTime Milliseconds(float mils)
	{
		return new WaitForTime(mils / 1000);
	}

	public static WaitForTime Minutes(float minutes)
	{
		return new WaitForTime(minutes * 60);
	}
}
