/*
 * Exposes two methods: one loads the configured scene with the chosen transition, wait and GC
 * options, and the other returns to the previous scene.
 */
using UnityEngine;

public class SceneTransitionTEST : MonoBehaviour
{
    public string Scene;
    public string Transition;
    public bool WaitForScene;
    public bool ForceGC;
    
    public void ChangeScene()
    {
        SceneTransition.LoadScene(Scene, Transition, ForceGC, WaitForScene);
    }

    public void GoBack()
    {
        SceneTransition.ReturnToPreviousScene(string.Empty, true, false);
    }
}
