/*
 * Drives a shot rig: it plays a randomly picked variant of a score, block or miss state on the
 * rig's Animator, and it creates or removes visual effects that are requested by string name. The
 * name "FX_BallTrail" only switches the TrailRenderer on or off. Any other name loads a prefab
 * through CreateVfx. Effects made by CreateParticles are kept by name until KillParticles or
 * DestroyManualVfx destroys them. Awake must run before any of these methods, because it fetches
 * the Animator and creates the tracking dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShotRig : MonoBehaviour
{
	/// <summary>
	/// Its position at spawn time is where FX_BlockIceShatter appears.
	/// </summary>
	public GameObject Basketball;

	public TrailRenderer Trail;

    private Animator _animator;

    /// <summary>
    /// Maps each effect name to its live instance. A second CreateParticles call with the same name
    /// replaces the entry, and the earlier instance stops being tracked.
    /// </summary>
    private Dictionary<string, GameObject> _manualDestroyParticles;

    public void DestroyManualVfx()
    {
        // Destroys every tracked effect and then empties the map, so a later KillParticles call
        // for those names finds nothing.
        foreach (var mv in _manualDestroyParticles.Values)
        {
            ObjMgr.Instance.Destroy(mv);
        }

        _manualDestroyParticles.Clear();
    }

    public void ShootAndScore()
    {
        // Resolves to one of "O_Score_01" through "O_Score_05".
        PlayAnimation(GetStateName("Score", 5), true);
    }

    public void ShootBlocked()
    {
        PlayAnimation(GetStateName("Block", 2), true);
    }

    public void ShootAndMiss()
    {
        PlayAnimation(GetStateName("Miss", 4), true);
    }

    public void AnimationComplete()
    {
        // Removes the whole rig through ObjMgr after a 0.25 second delay.
        ObjMgr.Instance.Destroy(this.gameObject, 0.25f);
    }

    public void CreateParticles(string name)
    {
        // The trail is a component already on the rig, so no prefab is spawned for it.
        if (name == "FX_BallTrail")
        {
            Trail.enabled = true;
            return;
        }

        var vfx = CreateVfx(name);

        if (vfx != null)
        {
            // Only instances that were created successfully are tracked.
            _manualDestroyParticles[name] = vfx;
        }
    }

    public void KillParticles(string name)
    {
        if (name == "FX_BallTrail")
        {
            Trail.enabled = false;
        }
        else
        {
            GameObject manualDestroyVfx = null;
            if (_manualDestroyParticles.TryGetValue(name, out manualDestroyVfx))
            {
                ObjMgr.Instance.Destroy(manualDestroyVfx);

                _manualDestroyParticles.Remove(name);
            }
        }        
    }

    public void PlayParticleAnimation(string name)
    {
        if(string.IsNullOrEmpty(name))
        {
            return;
        }

        // Expects exactly "Prefab.State". For example, "FX_A.Burst" spawns prefab FX_A and plays
        // its state Burst. Zero dots or more than one dot are rejected.
        string[] split = name.Split('.');

        if(split.Length != 2)
        {
            Debug.LogError(string.Format("Invalid particle animation name format \"{0}\"", name));
            return;
        }

        // This instance is not added to the tracking map, so KillParticles and DestroyManualVfx
        // never remove it.
        var partSysInst = CreateVfx(split[0]);

        if(partSysInst == null)
        {
            return;
        }

        Animator partAnimator = partSysInst.GetComponent<Animator>();

        if(partAnimator == null)
        {
            Debug.LogError(string.Format("The particle system \"{0}\" didn't have an Animator associated", split[0]));

            // An instance with no Animator is destroyed at once, so it is not left in the scene.
            ObjMgr.Instance.Destroy(partSysInst);

            return;
        }

        partAnimator.Play(split[1]);
    }

    #region Support Methods ---------------------------------

    protected void Awake()
    {
        _animator = GetComponent<Animator>();

        _manualDestroyParticles = new Dictionary<string, GameObject>(5);
    }

    private GameObject CreateVfx(string name)
    {
        if (name == "FX_BallTrail")
        {
            //nothing
            return null;
        }

        Transform parent = null;
        Vector3 initPos = Vector3.zero;

        if (name == "FX_HoopScore")
        {
            // The goal comes from the active faceoff config when there is one. Otherwise it comes
            // from the scene's PracticeManager.
            if (FaceoffManagerBase.Instance != null && FaceoffManagerBase.Instance.ActiveConfig != null)
            {
                parent = FaceoffManagerBase.Instance.ActiveConfig.Goal;
            }
            else
            {
                var practiceManager = FindObjectOfType<PracticeManager>();

                if(practiceManager != null)
                {
                    parent = practiceManager.ActiveGoal;
                }
            }

            initPos = parent.position;
        }
        else if (name == "FX_BlockIceShatter")
        {
            initPos = Basketball.transform.position;
        }

        // Loads "Prefabs/VFX/<name>". Names other than the two special cases spawn at the world
        // origin with no parent.
        var gObj = ObjMgr.Instance.InstantiateFromResources(string.Format("Prefabs/VFX/{0}", name), parent, initPos);

        if(gObj == null)
        {
            Debug.LogError(string.Format("Couldn't instantiate vfx named \"{0}\"", name));
            return null;
        }

        return gObj;
    }

    private string GetStateName(string baseName, int animSetCount = 0)
    {
        // An animSetCount of 0 gives suffix 01. Otherwise Random.Range(1, count + 1) picks from 1
        // to count, because the integer maximum is exclusive. "{2:00}" pads to two digits, so
        // ("Miss", 4) can give "O_Miss_03".
        return string.Format("{0}_{1}_{2:00}", "O", baseName, animSetCount == 0 ? 1 : UnityEngine.Random.Range(1, animSetCount + 1));
    }

    public void PlayAnimation(string stateName, bool crossFade = true)
    {
        // Layer -1 with normalized time 0 restarts the state from its start, even if that state is
        // already playing.
        _animator.Play(stateName, -1, 0f);
    }

    #endregion
}
