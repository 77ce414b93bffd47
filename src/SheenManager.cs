/*
 * Persistent singleton that sweeps a shared material's _Progress from 0 toward 1 over Duration
 * seconds. Sweeps repeat at random intervals between MinInterval and MaxInterval, and every
 * registered Sheen is refreshed each frame of a sweep. The _sheening flag lets only one sweep run
 * at a time, so a sweep requested during another ends at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SheenManager : MonoBehaviour
{
	public float Duration = 1.5f;
	public float MinInterval = 3.0f;
	public float MaxInterval = 4.0f;
	public Material SheenMaterial;

	private List<Sheen> _sheenFamily;
	private bool _sheening = false;
	private static SheenManager _instance = null;

	public void Register(Sheen s)
	{
		if(!_sheenFamily.Contains(s))
		{
			_sheenFamily.Add(s);
		}
	}

	public void Unregister(Sheen s)
	{
		if(_sheenFamily.Contains(s))
		{
			_sheenFamily.Remove(s);
		}
	}

	public void DoSheenNow()
	{
		StartCoroutine(Sheen());
	}

	protected void Awake()
	{
		DontDestroyOnLoad(gameObject);
		// Register and Unregister depend on this list existing, which is why Sheen registers from
		// Start.
		_sheenFamily = new List<Sheen>();
	}
	
	protected void Start()
	{
		// Reset to 0 so the material shows no sheen until the first sweep.
		SheenMaterial.SetFloat("_Progress", 0);
		StartCoroutine(DoSheen());
	}

	private IEnumerator DoSheen()
	{
		while(true)
		{
			yield return new WaitForSeconds(Random.Range(MinInterval, MaxInterval));
			yield return StartCoroutine(Sheen());
		}
	}

	public IEnumerator Sheen()
	{
		if(_sheening)
		{
			yield break;
		}

		_sheening = true;
		float progress = 0.0f;

		while(progress < 1.0f)
		{
			SheenMaterial.SetFloat("_Progress", progress);

			foreach(Sheen s in _sheenFamily)
			{
				if(s == null)
				{
					continue;
				}

				s.UpdateSheen();
			}

			yield return null;
			// Progress grows after each frame. With Duration 1.5 at 60 fps, a sweep lasts about 90
			// frames, and the last value set is just under 1.
			progress += Time.deltaTime / Duration;
		}

		// Destroyed Sheens compare equal to null in Unity, so they are skipped during the sweep
		// and purged here.
		_sheenFamily.RemoveAll(x => x == null);
		_sheening = false;
	}

	public static SheenManager Instance
	{
		get
		{
			if(_instance == null)
			{
				// Created lazily on first access, which lets Sheen.Start reach the manager even if
				// none is in the scene yet.
				_instance = ObjMgr.GetOrCreateSingletonFromResource<SheenManager>("Prefabs/SheenManager");
			}

			return _instance;
		}
	}
}
