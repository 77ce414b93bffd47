using UnityEngine;

/// <summary>
/// Shared prefs is used for communication between the extension and the main game.
/// </summary>
public class SharedPrefs : MonoBehaviour
{
	/// <summary>
	/// This suite name is not used; every call below goes through PlayerPrefs.
	/// </summary>
	private const string suite = "group.com.fentario.nbabreakaway";

	/// <summary>
	/// Sets the string for given key.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString (key, value);
	}

	/// <summary>
	/// Gets the string from key.
	/// </summary>
	/// <returns>The string.</returns>
	/// <param name="key">Key.</param>
	public static string GetString(string key)
	{
		// PlayerPrefs returns an empty string for a missing key, so callers cannot tell a missing
		// key from an empty value without HasKey.
		string val = string.Empty;

		val = PlayerPrefs.GetString(key);

		return val;
	}

	/// <summary>
	/// Deletes the key from prefs.
	/// </summary>
	/// <param name="key">Key.</param>
	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey (key);
	}

	/// <summary>
	/// Returns true or false if key exists.
	/// </summary>
	/// <returns><c>true</c>, if the key exists in the prefs space, <c>false</c> otherwise.</returns>
	/// <param name="key">Key.</param>
	public static bool HasKey(string key)
	{
		bool has = false;

		has = PlayerPrefs.HasKey (key);

		return has;
	}
}
