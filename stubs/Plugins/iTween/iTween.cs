// Stand-in for the iTween animation plug-in: named move/scale/rotate tweens, run by the DOTween stand-in.
using System.Collections;
using DG.Tweening;
using UnityEngine;

public static class iTween
{
	public enum EaseType { linear }

	public static Hashtable Hash(params object[] args)
	{
		var hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	/// <summary>
	/// Only name and easetype are applied, and any easetype means linear; iTween's other keys, such
	/// as delay or oncomplete, are ignored.
	/// </summary>
	static void Run(Tweener t, Hashtable args)
	{
		t.SetId(args["name"]);
		if (args["easetype"] is EaseType) t.SetEase(Ease.Linear);
	}

	static bool IsLocal(Hashtable args) { return args["islocal"] is bool b && b; }

	static float Time(Hashtable args) { return args["time"] is float f ? f : 1f; }

	public static void MoveTo(GameObject target, Hashtable args)
	{
		var to = (Vector3)args["position"];
		Run(IsLocal(args) ? target.transform.DOLocalMove(to, Time(args)) : target.transform.DOMove(to, Time(args)), args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Run(target.transform.DOScale((Vector3)args["scale"], Time(args)), args);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		var to = (Vector3)args["rotation"];
		Run(IsLocal(args) ? target.transform.DOLocalRotate(to, Time(args)) : target.transform.DORotate(to, Time(args)), args);
	}

	public static void StopByName(string name)
	{
		DOTween.Kill(name);
	}
}
