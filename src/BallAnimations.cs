/*
 * Drives the ball's Animator and its effects during shots. The shot methods build a state name
 * with GetStateName and play it through PlayAnimation. Each returns a coroutine that only ends
 * once AnimationComplete clears _waitingForEvent. CreateParticles and KillParticles track spawned
 * effects by name so they can be destroyed later, while the ball trail is switched on the
 * TrailRenderer instead of spawned. Awake must have run first, because it fetches the Animator and
 * creates the effect dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OBDALIA.NBAEngine.Models;

public class BallAnimations : MonoBehaviour
{
	public GameObject Basketball;
	public TrailRenderer Trail;

	public PlayType PlayType { get; set; }

	private Animator _animator;
	private bool _waitingForEvent;

	/// <summary>
	/// Effects spawned by CreateParticles, keyed by name. Spawning the same name again overwrites
	/// the entry, so the earlier object is no longer reachable from here.
	/// </summary>
	private Dictionary<string, GameObject> _manualDestroyParticles;


	public void Idle()
	{
		_animator.Play(GetStateName("Idle", 2));
	}


	public void StopAnimations()
	{
		_animator.Play("None");
	}


	public void DestroyManualVfx()
	{
		foreach (var go in _manualDestroyParticles.Values)
		{
			ObjMgr.Instance.Destroy(go);
		}

		_manualDestroyParticles.Clear();
	}


	public YieldInstruction ShootAndScore()
	{
		return this.PlayAnimation(GetStateName("Score", 3));
	}


	public YieldInstruction ShootUnstoppable()
	{
		return PlayAnimation(GetStateName("Unstoppable"));
	}


	public YieldInstruction ShootBlocked()
	{
		return PlayAnimation(GetStateName("Block", 2));
	}


	public YieldInstruction ShootAndMiss()
	{
		bool missLeft = (Random.value > 0.5f);
		// A left miss always uses variant 01, while a right miss picks between variants 01 and 02.
		string stateName = GetStateName(missLeft ? "Miss_Left" : "Miss_Right", (missLeft ? 1 : 2));
		return PlayAnimation(stateName);
	}


	public void AnimationComplete()
	{
		_waitingForEvent = false;
	}


	public void CreateParticles(string name)
	{
		if (name == "FX_BallTrail")
		{
			Trail.enabled = true;
			return;
		}

		var vfx = CreateVfx(name);
		if (vfx != null)
		{
			_manualDestroyParticles[name] = vfx;
		}
	}


	public void KillParticles(string name)
	{
		if (name == "FX_BallTrail")
		{
			Trail.enabled = false;
			return;
		}

		GameObject go = null;
		if (_manualDestroyParticles.TryGetValue(name, out go))
		{
			ObjMgr.Instance.Destroy(go);
			_manualDestroyParticles.Remove(name);
		}
	}


	public void PlayParticleAnimation(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}

		// The expected form is "Prefab.State": the part before the dot names the effect to spawn
		// and the part after it names the Animator state to play. Any other number of dots is
		// logged and ignored.
		string[] splitName = name.Split('.');
		if (splitName.Length != 2)
		{
			UnityEngine.Debug.LogError(string.Format("Invalid particle animation name format \"{0}\"", name));
			return;
		}
		
		var vfx = CreateVfx(splitName[0]);
		if (vfx == null)
		{
			return;
		}

		Animator animator = vfx.GetComponent<Animator>();
		if (animator == null)
		{
			UnityEngine.Debug.LogError(string.Format("The particle system \"{0}\" didn't have an Animator associated", splitName[0]));
			ObjMgr.Instance.Destroy(vfx);
			return;
		}

		animator.Play(splitName[1]);
	}


	protected void Awake()
	{
		_animator = GetComponent<Animator>();
		_manualDestroyParticles = new Dictionary<string, GameObject>(5);
	}


	protected void Start()
	{
	}


	private GameObject CreateVfx(string name)
	{
		if (name == "FX_BallTrail")
		{
			return null;
		}

		Transform parent = null;
		var position = Vector3.zero;
		// The score effect is parented to the active faceoff goal, or else to the goal of a
		// PracticeManager found in the scene, and it spawns at that goal's position.
		if (name == "FX_HoopScore")
		{
			if (FaceoffManagerBase.Instance != null && FaceoffManagerBase.Instance.ActiveConfig != null)
			{
				parent = FaceoffManagerBase.Instance.ActiveConfig.Goal;
			}
			else
			{
				var practiceManager = FindObjectOfType<PracticeManager>();
				if (practiceManager != null)
				{
					parent = practiceManager.ActiveGoal;
				}
			}
			position = parent.position;
		}
		else if (name == "FX_BlockIceShatter")
		{
			// The ice shatter spawns at the ball's current position, unparented; any other name
			// spawns at the world origin.
			position = Basketball.transform.position;
		}

		var go = ObjMgr.Instance.InstantiateFromResources(string.Format("Prefabs/VFX/{0}", name), parent, position);
		if (go == null)
		{
			UnityEngine.Debug.LogError(string.Format("Couldn't instantiate vfx named \"{0}\"", name));
			return null;
		}

		return go;
	}


	private string GetStateName(string baseName, int animSetCount = 0)
	{
		// The prefix is the first letter of the PlayType name. The suffix is a random
		// 1..animSetCount, because Unity's integer Random.Range excludes its upper bound, and it
		// is 1 when the count is 0. For example, Offense with "Score" and a count of 3 gives
		// "O_Score_01" to "O_Score_03".
		string prefix = this.PlayType.ToString().Substring(0, 1);
		int suffix = animSetCount != 0 ? Random.Range(1, 1 + animSetCount) : 1;
		return string.Format("{0}_{1}_{2:00}", prefix, baseName, suffix);
	}


	private IEnumerator WaitForAnimationEvent()
	{
		_waitingForEvent = true;
		while (_waitingForEvent)
		{
			yield return null;
		}
	}


	public YieldInstruction PlayAnimation(string stateName, bool crossFade = true)
	{
		if (crossFade)
		{
			// The transition lasts 0.1 of normalized time, and the state starts at time 0, so
			// replaying the current state restarts it.
			_animator.CrossFade(stateName, 0.1f, -1, 0f);
		}
		else
		{
			_animator.Play(stateName, -1, 0f);
		}

		// Callers that yield on the returned coroutine are held until AnimationComplete is called.
		return StartCoroutine(WaitForAnimationEvent());
	}
}
