/*
 * Adding this component also adds a Rigidbody to its GameObject, as RequireComponent demands.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class TransitionStressTestBehaviour : MonoBehaviour
{
	void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}
}
