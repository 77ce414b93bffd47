using UnityEngine;


namespace TMPro
{
    /// <summary>
    /// Vertex Structure to be used with Mesh.SetVertices
    /// </summary>
    public struct TMP_Vertex
    {
        /// <summary>
        /// C# lays out struct fields in declared order by default, so reordering these changes the
        /// vertex layout.
        /// </summary>
        public Vector3 position;
        public Vector2 uv;
        public Vector2 uv2;
        public Vector2 uv4;
        public Color32 color;
    }
}
