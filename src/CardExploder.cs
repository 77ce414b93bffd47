/*
 * Loops an explosion animation on the object's child meshes. Start records each child's local
 * position and launches Explode. Each cycle waits a second, tweens ExplosionProgress from 0 to 1
 * so UpdateMeshes pushes every child outward, fades an emissive blend in on their materials, adds
 * a Roundifier to each child and pulls them to the local origin at staggered times. It then waits
 * a second and calls Reset to restore them. Start must run before UpdateMeshes or Reset, because
 * both look up the recorded positions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

[ExecuteInEditMode]
public class CardExploder : MonoBehaviour {
    
    [Range(0.0f,1f)]
    public float ExplosionProgress = 0.0f;
    public float ExplosionSize = 0.5f;

    /// <summary>
    /// Captured once in Start and keyed by renderer; a child renderer added later has no key, so
    /// the indexer throws in UpdateMeshes or Reset.
    /// </summary>
    private Dictionary<MeshRenderer, Vector3> _initialPositions;

    public void Reset() {
        ExplosionProgress = 0.0f;
        MeshRenderer[] meshes = this.GetComponentsInChildren<MeshRenderer>();
        foreach (var mesh in meshes){
            mesh.transform.localPosition = _initialPositions[mesh];
            
            mesh.transform.localEulerAngles = Vector3.zero;
            
            mesh.material.SetFloat("_EmissiveBlend", ExplosionProgress);
            // Removes the Roundifier that Explode added, so the next cycle starts from unmodified
            // meshes; Destroy takes effect at the end of the frame.
            Destroy(mesh.GetComponent<SimpleRotate>());
            Destroy(mesh.GetComponent<Roundifier>());
        }
    }
    

    protected void Start() {     

        _initialPositions = new Dictionary<MeshRenderer, Vector3>();
        MeshRenderer[] meshes = this.GetComponentsInChildren<MeshRenderer>();
        foreach (var mesh in meshes){
            _initialPositions.Add(mesh, mesh.transform.localPosition);
        }
        
        StartCoroutine(Explode());
    }

    void UpdateMeshes() {
        MeshRenderer[] meshes = this.GetComponentsInChildren<MeshRenderer>();
        foreach (var mesh in meshes){
            Vector3 pos = _initialPositions[mesh];
            // Scales each mesh's offset along its own start vector: start (1,0,0), progress 1,
            // size 0.5 gives (1.5,0,0). A mesh starting at the origin never moves.
            mesh.transform.localPosition = pos + (pos * ExplosionProgress * ExplosionSize);
        }
    }
    void UpdateMeshEmissive(float progress) {

        MeshRenderer[] meshes = this.GetComponentsInChildren<MeshRenderer>();
        foreach (var mesh in meshes)
        {
            mesh.material.SetFloat("_EmissiveBlend", progress);
        }
    }

    IEnumerator Explode() {

        while (true) {

            yield return new WaitForSeconds(1f);

            DOTween.To(() => ExplosionProgress, x => ExplosionProgress = x, 1f, 0.3f).SetEase(Ease.OutQuart).OnUpdate(() => {
               UpdateMeshes();
            });
            // Only 0.2 s of the 0.3 s outward tween has passed, so the collapse sequence is built
            // while that tween is still running.
            yield return new WaitForSeconds(0.2f);

            Sequence seq = DOTween.Sequence();
            seq.Insert(0.125f,DOTween.To(() => 0f, x => UpdateMeshEmissive(x), 1f, 0.25f));

            MeshRenderer[] meshes = this.GetComponentsInChildren<MeshRenderer>();
            foreach (var mesh in meshes) {

                mesh.gameObject.AddComponent<Roundifier>();

                // Each mesh begins its 0.25 s move to the origin at a random time between 0.2 and
                // 0.4 s, so the sequence ends by about 0.65 s.
                seq.Insert(UnityEngine.Random.Range(0.2f,0.4f),mesh.transform.DOLocalMove(Vector3.zero,0.25f));

            }          

            yield return seq.WaitForCompletion();

            yield return new WaitForSeconds(1f);

            Reset();

        }
    }

}
