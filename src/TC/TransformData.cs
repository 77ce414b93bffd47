using UnityEngine;

namespace TC
{
    /// <summary>
    /// A snapshot of a transform's world position, world rotation and local scale.
    /// </summary>
    public class TransformData
    {
        public TransformData()
        {
            LocalScale = Vector3.one;
        }

        public TransformData(Transform t)
        {
            WorldPosition = t.position;
            EulerAngles = t.eulerAngles;
            LocalScale = t.localScale;
        }

        public Vector3 WorldPosition { get; set; }
        public Vector3 EulerAngles { get; set; }
        public Vector3 LocalScale { get; set; }
    }
}
