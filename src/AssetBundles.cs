/*
 * Downloads Unity asset bundles of textures from URLs built from the app settings, keeps them in
 * _bundles keyed by URL, and returns textures either at once from a loaded bundle or later through
 * a callback. Getters build a URL and look it up; when no texture is found they start
 * DownloadAssetCo, which either waits on an existing entry or creates and downloads a new one.
 * Each coroutine claims its entry while it runs and releases it at the end. PruneBundleReferences,
 * scheduled from Awake, unloads entries that are unclaimed and idle. Awake must run before any
 * getter because it creates the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TC.AppConfig;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using Object = UnityEngine.Object;
using OBDALIA.Contests;

public class AssetBundles : MonoBehaviour
{
	/// <summary>
	/// Tracks one bundle download per URL. The claim count keeps it from being pruned, and
	/// LastTouched starts the idle time used by pruning.
	/// </summary>
	private class BundleReference
	{
		private int _claims;

		public AssetBundle Bundle
		{
			get;
			set;
		}

		/// <summary>
		/// A download failed when Error is non-empty. Waiting coroutines stop waiting on either a
		/// Bundle or an Error.
		/// </summary>
		public bool HasError
		{
			get
			{
				return !string.IsNullOrEmpty(Error);
			}
		}

		public string Error
		{
			get;
			set;
		}

		public bool InUse
		{
			get
			{
				return _claims > 0;
			}
		}

		public float LastTouched
		{
			get;
			private set;
		}

		public void Claim()
		{
			_claims++;
			LastTouched = Time.time;
		}

		public void Release()
		{
			_claims--;
			LastTouched = Time.time;
		}
	}

	private Dictionary<string, BundleReference> _bundles;

	private static AssetBundles s_instance;

	public static AssetBundles Instance
	{
		get
		{
			if (s_instance == null)
			{
				// The result is cached after the first lookup.
				s_instance = ObjMgr.GetOrCreateSingleton<AssetBundles>();
			}
			return s_instance;
		}
	}

	public Texture GetPlayerImage(PlayerCard card, ImageSize size, Action<Texture, object> callback, object identifier)
	{
		if (card == null)
		{
			return null;
		}
		// A null card returns null, and the callback is never called.
		return GetPlayerImage(card.Media, card.TeamId, size, callback, identifier);
	}

	public Texture GetPlayerImage(IPlayerCardData cardData, ImageSize size)
	{
		return GetPlayerImage(cardData, size, null, null);
	}

	public Texture GetPlayerImage(IPlayerCardData cardData, ImageSize size, Action<Texture, object> callback, object identifier)
	{
		if (cardData == null)
		{
			return null;
		}
		return GetPlayerImage(cardData.Media, cardData.TeamId, size, callback, identifier);
	}

	/// <summary>
	/// Without a callback nothing is requested at all; only a texture from an already downloaded
	/// bundle is returned, otherwise null.
	/// </summary>
	public Texture GetPlayerImage(string mediaId, string teamId, ImageSize size, Action<Texture, object> callback, object identifier)
	{
		if (callback == null)
		{
			BundleReference value = null;
			if (_bundles.TryGetValue(GetAssetUrl(ImageType.PLAYERS, size, teamId.ToLower()), out value) && value.Bundle != null)
			{
				return GetAssetFromBundle<Texture>(value.Bundle, mediaId);
			}
			return null;
		}
		return GetTextureAsset(ImageType.PLAYERS, size, teamId.ToLower(), mediaId, callback, identifier);
	}

	public Texture GetActionImage(string mediaId, ImageSize size, Action<Texture, object> callback, object identifier)
	{
		// Each action image has its own bundle, named after mediaId, and the asset inside has the
		// same name.
		return GetTextureAsset(ImageType.ACTIONS, size, mediaId, mediaId, callback, identifier);
	}

	public void DownloadImagesForTeam(string teamId, params ImageSize[] sizes)
	{
		teamId = teamId.ToLower();
		if (sizes == null || sizes.Length == 0)
		{
			// Players map LARGE_1024 to the 512 URL, so this default list starts two coroutines
			// for one URL. The second finds the entry and waits instead of downloading again.
			sizes = new ImageSize[3]
			{
				ImageSize.SMALL_256,
				ImageSize.MEDIUM_512,
				ImageSize.LARGE_1024
			};
		}
		ImageSize[] array = sizes;
		foreach (ImageSize size in array)
		{
			string assetUrl = GetAssetUrl(ImageType.PLAYERS, size, teamId);
			StartCoroutine(DownloadAssetCo(assetUrl, null, null, null));
		}
	}

	public void DownloadPackTextures()
	{
		List<string> packTypes = new List<string>();
		// Collects each distinct non-empty PackType once, so each pack bundle is requested once.
		foreach (CardSeries series in DataCache.Find<CardSeries>())
		{
			if (!string.IsNullOrEmpty(series.PackType) && !packTypes.Contains(series.PackType))
			{
				packTypes.Add(series.PackType);
			}
		}
		foreach (string packType in packTypes)
		{
			string platformSpecificBaseUrl = GetPlatformSpecificBaseUrl(ImageType.PACKS);
			// Pack bundle URLs have no size suffix or extension: the packs base URL followed by
			// packType.
			platformSpecificBaseUrl += packType;
			StartCoroutine(DownloadAssetCo(platformSpecificBaseUrl, null, null, null));
		}
	}

	public Texture GetPackTexture(string packType, Action<Texture, object> callback, object identity)
	{
		string platformSpecificBaseUrl = GetPlatformSpecificBaseUrl(ImageType.PACKS);
		platformSpecificBaseUrl += packType;
		Texture texture = null;
		BundleReference value = null;
		if (_bundles.TryGetValue(platformSpecificBaseUrl, out value) && value.Bundle != null)
		{
			texture = GetAssetFromBundle<Texture>(value.Bundle, packType);
		}
		if (texture == null)
		{
			StartCoroutine(DownloadAssetCo(platformSpecificBaseUrl, packType, callback, identity));
		}
		return texture;
	}

	protected void Awake()
	{
		Object.DontDestroyOnLoad(base.gameObject);
		_bundles = new Dictionary<string, BundleReference>();
		// The first prune runs after 1 s, then every 30 s. DontDestroyOnLoad keeps the cache
		// across scene loads.
		InvokeRepeating("PruneBundleReferences", 1f, 30f);
	}

	private Texture GetTextureAsset(ImageType imageType, ImageSize size, string filename, string assetName, Action<Texture, object> callback, object identifier)
	{
		string assetUrl = GetAssetUrl(imageType, size, filename);
		Texture texture = null;
		BundleReference value = null;
		if (_bundles.TryGetValue(assetUrl, out value) && value.Bundle != null)
		{
			texture = GetAssetFromBundle<Texture>(value.Bundle, assetName);
		}
		// Returns null and downloads when the bundle isn't loaded or lacks the asset. A texture
		// returned at once means the callback is not called, so callers must handle both paths.
		if (texture == null)
		{
			StartCoroutine(DownloadAssetCo(assetUrl, assetName, callback, identifier));
		}
		return texture;
	}

	private string GetAssetUrl(ImageType imageType, ImageSize size, string filename)
	{
		// Example: PLAYERS, LARGE_1024, "xyz" becomes the players base URL plus "xyz_512.unity3d".
		if (imageType == ImageType.PLAYERS && size == ImageSize.LARGE_1024)
		{
			size = ImageSize.MEDIUM_512;
		}
		BuildConfig activeBuildConfig = ScriptableSingleton<AppSettings>.Instance.ActiveBuildConfig;
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(GetPlatformSpecificBaseUrl(imageType));
		stringBuilder.Append(filename);
		switch (size)
		{
		case ImageSize.SMALL_256:
			stringBuilder.Append("_256.unity3d");
			break;
		case ImageSize.MEDIUM_512:
			stringBuilder.Append("_512.unity3d");
			break;
		case ImageSize.LARGE_1024:
			stringBuilder.Append("_1024.unity3d");
			break;
		}
		return stringBuilder.ToString();
	}

	private string GetPlatformSpecificBaseUrl(ImageType imageType)
	{
		BuildConfig activeBuildConfig = ScriptableSingleton<AppSettings>.Instance.ActiveBuildConfig;
		StringBuilder stringBuilder = new StringBuilder();
		// Builds server + AppId + "/bundles/" + AssetVersion + "/Android/" + the lowercased type +
		// "/", for example ".../players/".
		stringBuilder.Append(activeBuildConfig.DirectAssetServer);
		stringBuilder.Append(ScriptableSingleton<AppSettings>.Instance.AppId);
		stringBuilder.Append("/bundles/");
		stringBuilder.Append(ScriptableSingleton<AppSettings>.Instance.AssetVersion);
		stringBuilder.Append("/Android/");
		stringBuilder.Append(imageType.ToString().ToLower());
		stringBuilder.Append("/");
		return stringBuilder.ToString();
	}

	private T GetAssetFromBundle<T>(AssetBundle bundle, string assetName = null) where T : Object
	{
		T result = null;
		// With a name, the asset is loaded by name. Otherwise a copy of mainAsset is instantiated
		// if it is a T. With neither, the result is null.
		if (!string.IsNullOrEmpty(assetName))
		{
			result = bundle.LoadAsset<T>(assetName);
		}
		else if (bundle.mainAsset != null && bundle.mainAsset is T)
		{
			result = (Object.Instantiate(bundle.mainAsset) as T);
		}
		return result;
	}

	private IEnumerator DownloadAssetCo(string url, string assetName, Action<Texture, object> callback, object identifier)
	{
		BundleReference bRef = null;
		if (_bundles.TryGetValue(url, out bRef))
		{
			// Another coroutine owns this download. The claim is taken before waiting, and the
			// wait checks once per frame.
			bRef.Claim();
			while (bRef.Bundle == null && !bRef.HasError)
			{
				yield return null;
			}
		}
		else
		{
			bRef = new BundleReference();
			// The entry is claimed and registered before the first yield. This keeps pruning from
			// removing it and makes concurrent requests for the same URL wait instead of
			// downloading twice.
			bRef.Claim();
			_bundles[url] = bRef;
			// AssetVersion is also the cache version, so raising it forces a fresh download
			// instead of a cached copy.
			WWW www = WWW.LoadFromCacheOrDownload(url, ScriptableSingleton<AppSettings>.Instance.AssetVersion);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				if (www.assetBundle != null)
				{
					bRef.Bundle = www.assetBundle;
				}
				else
				{
					bRef.Error = "Bundle null for " + url;
				}
			}
			else
			{
				bRef.Error = www.error;
			}
		}
		if (bRef.HasError)
		{
			// Errors containing "403" are logged as warnings, other errors as errors. On any
			// failure the callback is not invoked.
			if (bRef.Error.Contains("403"))
			{
				Debug.LogWarning("Bundle Error: " + bRef.Error + " " + url);
			}
			else
			{
				Debug.LogError("Bundle Error: " + bRef.Error + " " + url);
			}
		}
		else if (bRef.Bundle == null)
		{
			Debug.LogError("Bundle null for: " + url);
		}
		else if (callback != null)
		{
			Texture texture = GetAssetFromBundle<Texture>(bRef.Bundle, assetName);
			callback(texture, identifier);
		}
		// Release refreshes LastTouched, so an unclaimed entry survives at least 20 s after its
		// last use.
		bRef.Release();
	}

	private void PruneBundleReferences()
	{
		if (_bundles.Count == 0)
		{
			return;
		}
		// Keys are copied to an array first because removing from the dictionary while enumerating
		// it would throw. Example: released at t=100, a prune at t=115 keeps the entry and a prune
		// at t=121 removes it.
		string[] prunedKeys = (from x in _bundles
			where !x.Value.InUse && Time.time - x.Value.LastTouched > 20f
			select x.Key).ToArray();
		foreach (string key in prunedKeys)
		{
			if (_bundles[key].Bundle != null)
			{
				// Passing false unloads the bundle but leaves textures already loaded from it
				// alive.
				_bundles[key].Bundle.Unload(unloadAllLoadedObjects: false);
			}
			_bundles[key].Bundle = null;
			_bundles.Remove(key);
		}
	}
}
