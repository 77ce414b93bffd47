/*
 * Deduplicates materials at runtime: GetMaterial returns a cached material that matches the given
 * one, or else caches and returns the given one itself. Procedural and ordinary materials live in
 * separate lists, each compared by name plus the checked property values. IsGeneratingTextures
 * reports whether any cached procedural material is still processing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MaterialCache : MonoBehaviour
{
	public bool Generating;
	public int CacheSize;
	public float GenTime;
    
	private List<ProceduralMaterial> _pmCache;
	private List<Material> _cache;

	private static MaterialCache _instance;

	public static MaterialCache Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = ObjMgr.GetOrCreateSingleton<MaterialCache>();
			}
			return _instance;
		}
	}

	public ProceduralMaterial GetMaterial(ProceduralMaterial m)
	{
		var pm = _pmCache.FirstOrDefault(x => IsMatch(x, m));

		// Textures are rebuilt only when a procedural material is first inserted; on a match, the
		// cached object is returned and the argument is left untouched.
		if (pm == null)
		{
			m.RebuildTextures();
			pm = m;
			_pmCache.Add(m);
		}

		return pm;
	}

	public Material GetMaterial(
		Material m,
		params string[] colorProperties
	)
	{
		// Procedural materials go to the overload above, so colorProperties are ignored for them
		// and they never enter _cache.
		if (m is ProceduralMaterial)
		{
			return GetMaterial(m as ProceduralMaterial);
		}

		var mat = _cache.FirstOrDefault(x => IsMatch(x, m, colorProperties));

		if (mat == null)
		{
			mat = m;
			_cache.Add(m);
		}

		return mat;
	}

	public bool IsGeneratingTextures()
	{
		foreach (ProceduralMaterial m in this._pmCache)
		{
			if (m.isProcessing)
			{
				return true;
			}
		}
		return false;
	}

	protected void Awake()
	{
		_pmCache = new List<ProceduralMaterial>();
		_cache = new List<Material>();
	}

	private IEnumerator SetStats()
	{
		float genStart = 0;
		float lastGenTime = 0;

		while (true)
		{
			CacheSize = _pmCache.Count;
			Generating = IsGeneratingTextures();

			if (CacheSize > 0 && Generating && genStart == 0)
			{
				genStart = Time.realtimeSinceStartup;
			}

			if (!Generating && genStart != 0)
			{
				lastGenTime = (Time.realtimeSinceStartup - genStart);
				genStart = 0;
			}

			GenTime = lastGenTime;

			yield return null;
		}
	}

	private bool IsMatch(ProceduralMaterial pm1, ProceduralMaterial pm2)
	{
		if (pm1.name != pm2.name)
		{
			return false;
		}

		bool isMatch = true;
		foreach (ProceduralPropertyDescription desc in pm1.GetProceduralPropertyDescriptions())
		{
			switch (desc.type)
			{
				// Only color and float properties are compared; properties of other types are
				// skipped and do not affect the result. The list of properties comes from pm1
				// alone.
				case ProceduralPropertyType.Color3:
				case ProceduralPropertyType.Color4:
					isMatch = pm1.GetProceduralColor(desc.name) == pm2.GetProceduralColor(desc.name);
					break;
				case ProceduralPropertyType.Float:
					isMatch = pm1.GetProceduralFloat(desc.name) == pm2.GetProceduralFloat(desc.name);
					break;
			}

			if (!isMatch)
			{
				break;
			}
		}

		return isMatch;
	}

	private bool IsMatch(
		Material m1, 
		Material m2, 
		params string[] colorProperties
	)	{
		if (m1.name != m2.name)
		{
			return false;
		}

		bool isMatch = true;
		// With no colorProperties, the comparison is by name alone: two materials named "Grass"
		// match whatever their colors.
		foreach (string colorProp in colorProperties)
		{
			isMatch = m1.GetColor(colorProp) == m2.GetColor(colorProp);

			if (!isMatch)
			{
				break;
			}
		}

		return isMatch;
	}
}
