/*
 * Two event kinds for a distance transform computation: processing and completed.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public enum Compute_DistanceTransform_EventTypes { Processing, Completed }
}
