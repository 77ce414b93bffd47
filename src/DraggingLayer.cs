/*
 * Exposes the first instance that starts as a static reference.
 */
using UnityEngine;

public class DraggingLayer : MonoBehaviour
{
    public static DraggingLayer Instance;

    // Use this for initialization
    public void Start()
    {
        if (Instance == null)
            Instance = this;
    }
}
