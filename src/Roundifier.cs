/*
 * Morphs the attached mesh each frame from its original vertex positions toward points at Distance
 * from the mesh origin, reaching them Duration seconds after Start.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class Roundifier : MonoBehaviour {

    public float Distance = 0.2f;
    public float Duration = 0.5f;

    Mesh _m;
    MeshFilter _mf;

    private Vector3[] _originalPositions;
    private Vector3[] _positions;

    float _start;

	// Use this for initialization
	protected void Start () {
        _mf = GetComponent<MeshFilter>();
        _originalPositions = _mf.mesh.vertices;
        _positions = new Vector3[_originalPositions.Length];
        _start = Time.time;
	}
	
	// Update is called once per frame
	protected void Update () {
        for (int i = 0; i < _originalPositions.Length; i++){
            Vector3 inPosition = _originalPositions[i];
            // Lerp clamps its factor to 0..1, so after Duration every vertex stays on that sphere;
            // a vertex at the origin stays put because its normalized vector is zero.
            _positions[i] = Vector3.Lerp(inPosition, inPosition.normalized * Distance, (Time.time - _start) / Duration);
        }
        _mf.mesh.vertices = _positions;
	}
}
