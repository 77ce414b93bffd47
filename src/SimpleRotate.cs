using UnityEngine;

/// <summary>
/// Spins the object about its local Y axis at Speed degrees per second.
/// </summary>
public class SimpleRotate : MonoBehaviour
{
    public float Speed { get; set; }

    public void Update()
    {
        transform.Rotate(0f, Speed * Time.deltaTime, 0f);
    }
}
