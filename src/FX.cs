/*
 * Reference-counted visual effects that coroutines can wait on. Attach raises the count and calls
 * Show on the first attach and Touch on later ones. Dettach lowers it and calls Hide once it
 * reaches zero, Touch otherwise. StatBuffFx applies these to one stat label of a
 * PlayerCardDiamondView: Show tints the label yellow, spawns a prefab under the view and plays two
 * sounds, Touch only spawns the prefab, and Hide restores the color. Subclasses choose the label
 * and the prefab path.
 */
using System;
using DG.Tweening;
using TC;
using TMPro;
using UnityEngine;

using Object = UnityEngine.Object;
using ObjectRegistry = OBDALIA.ObjectRegistry;

public abstract class FxBase : MonoBehaviour
{
	public int RefCount { get; private set; }

	abstract protected YieldInstruction Show();
	abstract protected YieldInstruction Touch();
	abstract protected YieldInstruction Hide();

	public YieldInstruction Attach()
	{
		this.RefCount += 1;

		if (this.RefCount == 1)
		{
			return Show();
		}
		return Touch();
	}

	public YieldInstruction Dettach()
	{
		this.RefCount -= 1;
		// With a count of 1, Dettach gives 0 and calls Hide. An extra Dettach gives -1 and calls
		// Hide again, so the next Attach reaches only 0 and calls Touch instead of Show.
		if (this.RefCount <= 0)
		{
			return Hide();
		}
		return Touch();
	}
}

public abstract class FxBase<T> : FxBase
{
	public abstract void Init(T data);
}

public abstract class StatBuffFx : FxBase<PlayerCardDiamondView>
{
	const float DURATION = 0.25f;

	protected PlayerCardDiamondView _view;
	Color _origColor;
	Color _buffedColor;
	Sequence _seq;

	TextMeshProUGUI _label;

	abstract protected TextMeshProUGUI GetLabel();
	abstract protected string GetPrefabPath();

	/// <summary>
	/// Must run before the first Attach, because Show, Touch and Hide read _label and _view. The
	/// label's color at this point is what Hide restores.
	/// </summary>
	public override void Init(PlayerCardDiamondView view)
	{
		this._view = view;
		this._label = this.GetLabel();
		this._origColor = this._label.color;
		this._buffedColor = new Color32(255, 255, 0, 255);
	}

	protected override YieldInstruction Show()
	{
		this._label.color = _buffedColor;

		var fx = ObjMgr.Instance.InstantiateFromResources(GetPrefabPath());
		fx.transform.parent = _view.transform;
		fx.transform.localPosition = Vector3.zero;

		var aMgr = ObjectRegistry.Registry.Find<AudioManager>();
		aMgr.PlaySound(AudioSourceEnum.BUFFWHOOSH);
		aMgr.PlaySound(AudioSourceEnum.BUFFHIT, 0.2f);

		return this.CreateSequence();
	}

	protected override YieldInstruction Touch()
	{
		var fx = ObjMgr.Instance.InstantiateFromResources(GetPrefabPath());
		fx.transform.parent = _view.transform;
		fx.transform.localPosition = Vector3.zero;
		return this.CreateSequence();
	}

	protected override YieldInstruction Hide()
	{
		this._label.color = this._origColor;
		return this.CreateSequence();
	}

	/// <summary>
	/// A running sequence is jumped to its end without firing callbacks, so its pending Rebind is
	/// dropped in favour of the new one. Each new sequence punches the label and calls Rebind at
	/// 0.4s.
	/// </summary>
	private YieldInstruction CreateSequence()
	{
		if (this._seq != null)
		{
			this._seq.Complete(false);
		}

		this._seq = DOTween.Sequence();
		this._seq.Insert(0.4f, this._label.transform.DOPunchScale(Vector3.one, DURATION));
		this._seq.InsertCallback(0.4f, () =>
		{
			_view.Rebind();
		});

		return this._seq.WaitForCompletion();
	}
}

public class OffensiveStatBuffFx : StatBuffFx
{
	protected override TextMeshProUGUI GetLabel()
	{
		return this._view.Offense;
	}

	protected override string GetPrefabPath()
	{
		return "Prefabs/VFX/FX_BuffOffense";
	}
}

public class DefensiveStatBuffFx : StatBuffFx
{
	protected override TextMeshProUGUI GetLabel()
	{
		return this._view.Defense;
	}

	protected override string GetPrefabPath()
	{
		return "Prefabs/VFX/FX_BuffDefense";
	}
}
