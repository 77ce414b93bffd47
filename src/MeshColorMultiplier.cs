/*
 * Scales the colors of child renderers and UI graphics by a factor and restores them. Awake builds
 * one controller per child Graphic and per Renderer whose shared material has a non-black _Color,
 * and each controller remembers its starting color. SetMultiplier always multiplies those
 * originals, so repeated calls don't compound. The tweened overloads animate from the last factor
 * applied.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class MeshColorMultiplier : MonoBehaviour
{
	private List<ColorController> _controllers;
	private float _lastMultiplier = 1f;

	public void Init()
	{
		_controllers = new List<ColorController>();

		var renderers = this.GetComponentsInChildren<Renderer>();
		foreach (var r in renderers)
		{
			// Black is skipped because multiplying it leaves it black.
			if (r.sharedMaterial.HasProperty("_Color") && r.sharedMaterial.color != Color.black)
			{
				_controllers.Add(new RendererColorController(r));
			}
			
		}

		var graphics = this.GetComponentsInChildren<Graphic>();
		foreach (var g in graphics)
		{
			_controllers.Add(new GraphicColorController(g));
		}
	}

	public void SetMultiplier(float multiplier, bool includeAlpha = false)
	{
		foreach (var controller in _controllers)
		{
			// For example, an original of (0.8, 0.6, 0.4, 1) at 0.5 becomes (0.4, 0.3, 0.2, 1),
			// with alpha kept unless includeAlpha is set.
			controller.SetColor(MultiplyColor(controller.OriginalColor, multiplier, includeAlpha));
		}
		_lastMultiplier = multiplier;
	}

	public Tweener SetMultiplier(float multiplier, float duration, bool includeAlpha = false)
	{
		// Returns null when there is nothing to tint, so callers must check before chaining.
		if (_controllers.Count == 0) { return null; }

		return DOTween.To(
			() => _lastMultiplier,
			x => SetMultiplier(x, includeAlpha),
			multiplier,
			duration
		);
	}

	public void ResetMultiplier(bool destroyAfter = false)
	{
		foreach (var controller in _controllers)
		{
			controller.Reset();
		}

		if (destroyAfter)
		{
			Object.Destroy(this);
		}
		else
		{
			// Puts the tween start back at 1 so that a later tweened call animates from the
			// untinted state.
			this._lastMultiplier = 1f;
		}
	}

	/// <summary>
	/// With no controllers it resets at once and returns null. Otherwise it tweens the factor back
	/// to 1 without alpha and resets on completion.
	/// </summary>
	public Tweener ResetMultiplier(float duration, bool destroyAfter = false)
	{
		Tweener t = null;

		if (_controllers.Count == 0)
		{
			this.ResetMultiplier(destroyAfter);
		}
		else
		{
			t = this.SetMultiplier(1f, duration);
			t.OnComplete(() =>
			{
				this.ResetMultiplier(destroyAfter);
			});
		}

		return t;
	}

	protected void Awake()
	{
		this.Init();
	}

	private Color MultiplyColor(Color c, float multiplier, bool includeAlpha)
	{
		var alpha = c.a;
		var ret = c * multiplier;

		if (!includeAlpha)
		{
			ret.a = alpha;
		}

		return ret;
	}

	private abstract class ColorController
	{
		abstract public void SetColor(Color c);
		abstract public void Reset();
		public Color OriginalColor { get; protected set; }
	}

	private class GraphicColorController : ColorController
	{
		Graphic _g;

		public GraphicColorController(Graphic g)
		{
			_g = g;

			if (g is TextMeshProUGUI)
			{
				this.OriginalColor = ((TextMeshProUGUI)g).color;
			}
			else
			{
				this.OriginalColor = this._g.color;
			}
		}

		override public void SetColor(Color c)
		{
			if (_g is TextMeshProUGUI)
			{
				((TextMeshProUGUI)_g).color = c;
			}
			else
			{
				_g.color = c;
			}
		}
		override public void Reset()
		{
			this._g.color = this.OriginalColor;
		}
	}

	private class RendererColorController : ColorController
	{
		Renderer _r;
		Material _original;

		public RendererColorController(Renderer r)
		{
			this._r = r;
			this._original = r.sharedMaterial;
			// Reading material gives the renderer its own material instance. Reset puts the shared
			// material back instead of recoloring it.
			this.OriginalColor = _r.material.color;
		}

		override public void SetColor(Color c)
		{
			this._r.material.color = c;
		}
		override public void Reset()
		{
			this._r.material = this._original;
		}
	}
}
