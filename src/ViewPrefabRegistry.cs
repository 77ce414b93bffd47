/*
 * Indexes the inspector's prefab list by name and by an upper-snake-case label built from each
 * name, and looks prefabs up by that label.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ViewPrefabRegistry : MonoBehaviour
{
	public List<GameObject> Prefabs = new List<GameObject>();

	private Dictionary<string, GameObject> _enumMap;
	private Dictionary<string, GameObject> _prefabMap;
	private string _system;

	public ViewPrefabRegistry()
	{
	}

	public void AddPrefab(GameObject prefab)
	{
		BaseViewAbstract view = prefab.GetComponent<BaseViewAbstract>();
		if (view == null)
		{
			return;
		}
	}

	public void RemovePrefabAt(int index)
	{

	}

	private void RewriteDialogTypes()
	{

	}

	public void Awake()
	{
		_prefabMap = new Dictionary<string, GameObject>();
		// Dictionary.Add throws on a repeated key, so two prefabs with the same name, or names
		// giving the same label, stop Awake.
		foreach (GameObject prefab in Prefabs)
		{
			if (prefab != null)
			{
				_prefabMap.Add(prefab.name, prefab);
			}
		}

		_enumMap = new Dictionary<string, GameObject>();
		foreach (GameObject prefab in Prefabs)
		{
			if (prefab != null)
			{
				string name = GetDialogEnumLabel(prefab.name);
				_enumMap.Add(name, prefab);
			}
		}
	}

	public GameObject GetDialogPrefab(string dialog)
	{
		// The indexer throws KeyNotFoundException for a label that is not registered.
		return _enumMap[dialog];
	}

	private string GetDialogEnumLabel(string val)
	{
		// Puts an underscore, absorbing any whitespace, between a lowercase and an uppercase
		// letter and before the last capital of an acronym followed by a word, then uppercases.
		// "ConfirmDialog" becomes "CONFIRM_DIALOG" and "HUDMenu" becomes "HUD_MENU".
		string regexPattern = @"(?:(?<=[a-z])\s*(?=[A-Z]))" + "|" + @"(?:(?<=[A-Z])\s*(?=[A-Z][a-z]))";
		Regex regex = new Regex(regexPattern);
		return regex.Replace(val, "_").ToUpper();
	}
}
