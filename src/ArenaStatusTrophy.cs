/*
 * Offers write-only setters that scale the trophy uniformly and set the speed of its rotation.
 */
using UnityEngine;

public class ArenaStatusTrophy : MonoBehaviour
{
  public Transform Trophy;
  public SimpleRotate Rotation;
  public Transform Effect;

  public float Scale { set { Trophy.localScale = Vector3.one * value; } }
  public float RotationSpeed { set { Rotation.Speed = value; } }
}
