/*
 * Holds two public transforms marking the offensive and defensive positions.
 */
using UnityEngine;

public class FaceoffRig : MonoBehaviour
{
	public Transform OffensivePosition;
	public Transform DefensivePosition;
}
