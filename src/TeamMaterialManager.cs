/*
 * Supplies player card background materials by view type, team and rarity, mapping raw rarities 1
 * to 6 onto three tiers. Tiers 1 and 2 get a per-team copy of the tinted base material with the
 * team's lookup texture. These copies are cached by view type, team and tier, while tier 3 shares
 * the gold base material.
 */
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using UnityEngine;


public class TeamMaterialManager {
	private static Dictionary<string, Material> _cache;
	private static Dictionary<int, int> _rarityMap;

	static TeamMaterialManager()
	{
		_rarityMap = new Dictionary<int, int>
		{
			{1, 1},
			{2, 1},
			{3, 2},
			{4, 2},
			{5, 2},
			{6, 3}
		};

		_cache = new Dictionary<string, Material>();
	}

	public static Material GetMaterial(CardViewType viewType, string teamId, int rarity)
	{
		int mappedRarity = 0;
		// A rarity outside 1 to 6 is logged and yields null.
		if(!_rarityMap.TryGetValue(rarity, out mappedRarity))
		{
			Debug.Log(string.Format("Invalid rarity value of {0}", rarity));
			return null;
		}

		Material retVal = null;
		if( mappedRarity != 3 )
		{
			// For example, a Diamond view for team T at rarity 4 uses the key "Diamond.T.2".
			string key = string.Format("{0}.{1}.{2}", viewType, teamId, mappedRarity);

			Material cachedMat = null;
			if(!_cache.TryGetValue(key, out cachedMat))
			{
				// The base material is copied so setting a team texture does not change the shared
				// asset.
				cachedMat = GameObject.Instantiate( GetBaseMaterial(viewType, mappedRarity) );
				Texture2D lookupTex = Resources.Load<Texture2D>(string.Format("Textures/Cards/Player/Backgrounds/{0}_{1}", teamId, mappedRarity));
				cachedMat.SetTexture("_LookupTex", lookupTex);
				_cache.Add(key, cachedMat);
			}
			retVal = cachedMat;
		}
		else
			retVal = GetBaseMaterial(viewType, mappedRarity);

		return retVal;
	}

	private static Material GetBaseMaterial(CardViewType viewType, int mappedRarity)
	{
		string viewTypeFolder = viewType == CardViewType.Diamond ? "Diamond" : "Card";
		string tint = mappedRarity == 3 ? "Gold" : "Tinted";

		return Resources.Load<Material>(string.Format("Textures/Cards/Player/Backgrounds/Materials/{0}{1}", viewTypeFolder, tint) );
	}
}
