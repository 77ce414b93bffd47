using UnityEngine;

public class WaitForSceneTEST : MonoBehaviour
{
	private void Start()
    {

	}
	
	// Update is called once per frame
	private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Clears the global wait flag, which lets a scene transition waiting on it continue.
            SceneTransition.WaitForScene = false;
        }
	}
}
