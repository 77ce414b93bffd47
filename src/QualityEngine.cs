using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to monitor FPS and lower the quality until it reaches an acceptable level
/// </summary>
public class QualityEngine : MonoBehaviour {
    public float FpsTarget = 30.0f;
    public int ConsecutiveFailuresThreshold = 3;
    private int _frameCount = 0;

    public void Start() {
        this.SetInitialState();
        this.StartCoroutine(this.MonitorFramerate());
    }

    public void Update() {
        _frameCount++;   
    }

    private void ResetState() {
        PlayerPrefs.DeleteKey("VertexLit");
    }

    private void SetInitialState() {
        // A quality drop from an earlier session is restored at startup, so a device only has to
        // fail once.
        if(PlayerPrefs.HasKey("VertexLit")) {
            this.EnableVertexLitRendering();
        }
    }

    private IEnumerator MonitorFramerate() {
        var qualityActions = new Queue<string>();
        qualityActions.Enqueue("EnableVertexLitRendering");

        var wait = new WaitForSeconds(1);
        var time = 0.0f;
        var belowTarget = 0;

        while(true) {
            time = Time.realtimeSinceStartup;
            yield return wait;

            // check how our frame rate calculations have looked in last second
            var fps = _frameCount / (Time.realtimeSinceStartup - time);

            // reset counter
            _frameCount = 0;

            if(fps < FpsTarget) {
                belowTarget++;
            } else {
                belowTarget = 0;
            }

            // Strictly greater, so with the threshold of 3 it takes four slow seconds in a row
            // before quality drops.
            if(belowTarget > ConsecutiveFailuresThreshold) {
                var call = qualityActions.Dequeue();
                // SendMessage looks the method up by name, so renaming EnableVertexLitRendering
                // silently breaks this step.
                this.SendMessage(call);

                belowTarget = 0;

                // Once the queue is empty the component removes itself and stops monitoring.
                if(qualityActions.Count == 0) {
                    // no further quality reductions left so we should kill this script
                    Destroy(this);
                }
            }
        }
    }

    private void EnableVertexLitRendering() {
        Debug.Log("Vertex Lighting Enabled");
        PlayerPrefs.SetInt("VertexLit", 1);
        // Throws if no camera is tagged MainCamera.
        Camera.main.renderingPath = RenderingPath.VertexLit;
    }
}
