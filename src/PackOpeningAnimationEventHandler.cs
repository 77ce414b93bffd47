/*
 * Receives animation events from the pack opening animator and passes each to its delegate, doing
 * nothing when none is set; the end event passes this GameObject so the receiver can destroy it.
 */
using System;
using UnityEngine;

public class PackOpeningAnimationEventHandler : MonoBehaviour
{
    public Action DisableCalloutCallback;
    public Action SpawnPackContentsCallback;
    public Action<GameObject> AnimationEndCallback;

    public void OnDisableCallout()
    {
        if (DisableCalloutCallback != null)
        {
            DisableCalloutCallback();
        }
    }

    public void OnPackBurst()
    {
        if (SpawnPackContentsCallback != null)
        {
            SpawnPackContentsCallback();
        }
    }

    public void OnAnimationEnd()
    {
        if (AnimationEndCallback != null)
        {
            AnimationEndCallback(gameObject);
        }
    }
}
