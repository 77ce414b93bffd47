// Stand-in for the plug-ins' native update hooks: a hidden object that advances tweens and runs deferred plug-in callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginRunner : MonoBehaviour
{
	static PluginRunner _instance;
	static readonly List<KeyValuePair<int, Action>> _later = new List<KeyValuePair<int, Action>>();

	/// <summary>Creates the runner (again, after an engine reset destroyed it, dropping what the old one held).</summary>
	internal static void Ensure()
	{
		if (_instance != null) return;
		if (!ReferenceEquals(_instance, null)) {
			DG.Tweening.DOTween.tweens.Clear();
			_later.Clear();
		}
		var go = new GameObject("PluginRunner");
		DontDestroyOnLoad(go);
		_instance = go.AddComponent<PluginRunner>();
	}

	/// <summary>Runs the action on the main thread in a later frame.</summary>
	internal static void Later(Action action)
	{
		Ensure();
		_later.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
	}

	void Update()
	{
		foreach (var a in _later.ToArray())
			if (a.Key < Time.frameCount) {
				_later.Remove(a);
				a.Value();
			}
		DG.Tweening.DOTween.Step(Time.deltaTime);
	}
}
