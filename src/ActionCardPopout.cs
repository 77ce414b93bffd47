using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Has no behaviour; it only exists to be attached in the scene.
/// </summary>
public class ActionCardPopout : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
    }
    
    // Update is called once per frame
    void Update () {
		
    }
}
