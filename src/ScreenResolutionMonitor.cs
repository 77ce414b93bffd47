using UnityEngine;
using System.Collections;

/// <summary>
/// Periodically checks resolution to detect if it has changed and fires an event to notify any interested parties
/// </summary>
public class ScreenResolutionMonitor : MonoBehaviour {
    public delegate void ResolutionChangeDelegate(Resolution newResolution);
    /// <summary>
    /// Static, so subscribers must remove their handlers or they stay referenced across scenes.
    /// </summary>
    public static event ResolutionChangeDelegate OnResolutionChanged;

    private Resolution _lastResolution;

    private void Awake() {
        // Survives scene loads so one monitor keeps firing for the whole session.
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    private void Start() {
        _lastResolution = Screen.currentResolution;
        StartCoroutine(this.MonitorResolution());
    }

    private IEnumerator MonitorResolution() {
        var wait = new WaitForSeconds(.5f);

        while(true) {
            // Compares window size rather than the display mode, and the event reports
            // that window size, taking the remaining fields from Screen.currentResolution.
            if(Screen.width != _lastResolution.width || Screen.height != _lastResolution.height) {
                if(OnResolutionChanged != null) {
                    var newResolution = Screen.currentResolution;
                    newResolution.width = Screen.width;
                    newResolution.height = Screen.height;
                    OnResolutionChanged(newResolution);
                }
                // Stored after firing, so handlers that read the old size see no update yet.
                _lastResolution.width = Screen.width;
                _lastResolution.height = Screen.height;
            }
            yield return wait;
        }
    }
}
