using System;
using System.Collections;
using System.Collections.Generic;
using TC;
using TMPro;
using UnityEngine;

public class ShotClock : MonoBehaviour
{
    public TextMeshProUGUI Seconds;
    public GameObject Period;

    private Coroutine _clock;
    private float _seconds;
    private float _original;
    private Action _completedCallback;

    public int TimeLeft
    {
        get
        {
            // Floored, so 9.9 s reads 9. It reads 0 once stopped.
            return Mathf.FloorToInt(_seconds);
        }
    }
    public bool IsRunning { get; private set; }

    /// <summary>
    /// Sets a given number of seconds on the shot clock and begins the countdown.
    /// </summary>
    /// <param name="seconds">The total length of the clock.</param>
    public void StartClock(float seconds, Action completedCallback = null)
    {
        // Doesn't stop a countdown already running. Reset does that before calling here.
        Seconds.gameObject.SetActive(true);
        _original = seconds;
        _clock = StartCoroutine(Countdown(seconds));
        _completedCallback = completedCallback;
    }

    /// <summary>
    /// Stops the shot clock.
    /// </summary>
    public void StopClock()
    {
        IsRunning = false;
        _seconds = 0f;

        if (_clock != null)
        {
            StopCoroutine(_clock);
            _clock = null;
        }

        Seconds.gameObject.SetActive(false);
        Period.SetActive(false);
    }

    /// <summary>
    /// Adds the time specified to the shot clock, restarting if necessary.
    /// </summary>
    public void AddSeconds(int seconds)
    {
        // Adds to the remaining time, so 5.4 s left plus 3 gives 8.4 s. When stopped, only the
        // added seconds run. A running clock left with no time runs out: its callback runs once.
        if (IsRunning && _seconds + seconds <= 0.0f)
        {
            StopClock();
            _completedCallback?.Invoke();
        }
        else
        {
            Reset(_seconds + seconds);
        }
    }

    /// <summary>
    /// Resets the shot clock, automatically canceling running timer.
    /// </summary>
    /// <param name="newSeconds">The seconds until end of shot clock.</param>
    public void Reset(float newSeconds = 0.0f)
    {
        // With a running clock, 0 restarts from the original length. With no running clock, 0
        // starts nothing. The callback is kept either way.
        if (_clock != null)
        {
            StopCoroutine(_clock);
            _clock = null;
            if (newSeconds == 0.0f)
            {
                newSeconds = _original;
            }
        }

        if (newSeconds > 0.0f)
        {
            StartClock(newSeconds, _completedCallback);
        }
    }

    private IEnumerator Countdown(float seconds)
    {
        IsRunning = true;
        Period.SetActive(false);
        var wait = new WaitForSeconds(1.0f);
        _seconds = seconds;

        // Above 10 s it counts whole seconds. While paused it polls each frame without losing
        // time.
        while (_seconds > 10.0f)
        {
            if (StateHandler.Instance.IsPaused)
            {
                yield return null;
                continue;
            }
            Seconds.text = Mathf.FloorToInt(_seconds).ToString();
            _seconds -= 1f;
            yield return wait;
        }
        Period.SetActive(true);
        while (_seconds > 0.0f)
        {
            if (StateHandler.Instance.IsPaused)
            {
                yield return null;
                continue;
            }
            // Tenths with Period shown. For example, 7.35 s shows "73" and 0.5 s shows "05".
            Seconds.text = Mathf.FloorToInt(_seconds * 10f).ToString("D2");
            _seconds -= Time.deltaTime;
            yield return null;
        }
        if (_completedCallback != null)
        {
            _completedCallback();
        }
        // Stays visible one more second after reaching zero, then hides.
        IsRunning = false;
        yield return wait;
        StopClock();
    }
}
