/*
 * Paints one flat color over child renderers and UI graphics and later restores them. Awake
 * records each renderer's shared material and collects the child Graphics. SetTint writes into
 * per-renderer material instances. ResetTint restores the shared materials but sets the graphics
 * to white.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using Tweener = DG.Tweening.Tweener;
using Easings = DG.Tweening.Ease;

public class MeshTinter : MonoBehaviour
{
	private Dictionary<Renderer, Material> _originals;
	private Graphic[] _graphicOriginals;

	public void Init()
	{
		this._originals = new Dictionary<Renderer, Material>();

		var renderers = this.GetComponentsInChildren<Renderer>();
		foreach (var r in renderers)
		{
			this._originals.Add(r, r.sharedMaterial);
		}

		this._graphicOriginals = this.GetComponentsInChildren<Graphic>();
	}

	public void SetTint(Color t)
	{
		foreach (var r in this._originals.Keys)
		{
			r.material.color = t;
		}

		foreach (var g in this._graphicOriginals)
		{
			if (g is TextMeshProUGUI)
			{
				((TextMeshProUGUI)g).color = t;
			}
			else
			{
				g.color = t;
			}
		}
	}

	public Tweener SetTint(Color t, float duration)
	{
		// Returns null when there are no renderers, even if graphics exist, and the tween starts
		// from the first renderer's color.
		if (_originals.Count == 0) { return null; }

		var r = this._originals.Keys.First();

		return DG.Tweening.DOTween.To(
			() => r.material.color,
			x => this.SetTint(x),
			t,
			duration
		);
	}

	public void ResetTint(bool destroyAfter = false)
	{
		foreach (var r in this._originals.Keys)
		{
			r.material = this._originals[r];
		}

		foreach (var g in this._graphicOriginals)
		{
			if (g is TextMeshProUGUI)
			{
				((TextMeshProUGUI)g).color = Color.white;
			}
			else
			{
				g.color = Color.white;
			}
		}

		if (destroyAfter)
		{
			Object.Destroy(this);
		}
	}

	public Tweener ResetTint(float duration, bool destroyAfter = false)
	{
		if (_originals.Count == 0) { return null; }

		// Tweens to white, then restores the materials when the tween completes.
		var t = this.SetTint(Color.white, duration);
		t.OnComplete(() => {
			this.ResetTint(destroyAfter);
		});
		
		return t;
	}

	protected void Awake()
	{
		this.Init();
	}
}
