using UnityEngine;

/// <summary>
/// The shot animations of an instantiated shot rig, a game object carrying a ShotRig.
/// </summary>
public static class ShotFaceoffAnimations
{
    public static void ShootAndScore(this GameObject rig)
    {
        rig.GetComponent<ShotRig>().ShootAndScore();
    }

    public static void ShootAndMiss(this GameObject rig)
    {
        rig.GetComponent<ShotRig>().ShootAndMiss();
    }

    public static void ShootBlocked(this GameObject rig)
    {
        rig.GetComponent<ShotRig>().ShootBlocked();
    }
}
