/*
 * Shows a row of shot markers. ShotCounter builds ten items under itself, marks the first count of
 * them pending, sets up a RadialLayout arc, and then fills items in order as results arrive.
 * ShotResolved maps to an outcome by the blocked flag first, then by a score of 0, 2 or 3; any
 * other score becomes None. ShotCounterItem shows an outcome as a background colour and label, or
 * as a miss icon, and punches its scale for every outcome except None and Pending.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using OBDALIA.NBAEngine.Runtime;

public class ShotCounter : MonoBehaviour
{
	public GameObject ItemPrefab;

	private RadialLayout _layout;
	private int _nextShotIndex;
	private System.Collections.Generic.List<ShotCounterItem> _items;

	public void ResolveNextShot(OBDALIA.NBAEngine.Events.ShotResolved data)
	{
		ResolveNextShot(DetermineOutcome(data));
	}

	public static ShotCounterItem.Outcome DetermineOutcome(OBDALIA.NBAEngine.Events.ShotResolved data)
	{
		ShotCounterItem.Outcome o = ShotCounterItem.Outcome.None;

		if(data.PlayBlocked)
		{
			o = ShotCounterItem.Outcome.Blocked;
		}
		else if (data.Score == 0)
		{
			o = ShotCounterItem.Outcome.Miss;
		}
		else if(data.Score == 2)
		{
			o = ShotCounterItem.Outcome.Score2;
		}
		else if(data.Score == 3)
		{
			o = ShotCounterItem.Outcome.Score3;
		}
		else
		{
			o = ShotCounterItem.Outcome.None;
		}

		return o;
	}

	public void ResolveNextShot(ShotCounterItem.Outcome o)
	{
		// Results beyond the last item are dropped. The index only moves forward until Init resets
		// it.
		if(_nextShotIndex > _items.Count - 1)
		{
			return;
		}

		// Post-increment hands out each item once, in list order.
		ShotCounterItem item = _items[_nextShotIndex++];
		item.SetOutcome(o);
	}

	public void Init(int count)
	{
		_items = new System.Collections.Generic.List<ShotCounterItem>();
		ObjMgr.Instance.DestroyChildren(transform);

		// There are always ten items. Those at index count and above keep the faint None look set
		// by their own Awake, so count 6 gives six pending markers and four faint ones.
		for(int i = 0; i < 10; i++)
		{
			ShotCounterItem item = ObjMgr.Instance.Instantiate<ShotCounterItem>(ItemPrefab);
			item.transform.SetParent(transform, false);

			if(i < count)
			{
				item.SetOutcome(ShotCounterItem.Outcome.Pending);
			}

			_items.Add(item);
		}

		_layout.MaxAngle = 41.0f;
		// Centres the 41-degree arc on 270 degrees, giving a start angle of 270 - 20.5 = 249.5.
		_layout.StartAngle = 270 - _layout.MaxAngle * 0.5f;
		_nextShotIndex = 0;
	}

	protected void Awake()
	{
		// Init uses _layout, so Init must run after Awake.
		_layout = GetComponent<RadialLayout>();
	}

	public System.Collections.Generic.List<ShotCounterItem> GetItems()
	{
		return _items;
	}
}

public class ShotCounterItem : MonoBehaviour
{
	public enum Outcome
	{
		None,
		Pending,
		Blocked,
		Miss,
		Score2,
		Score3,
		Steal
	}

	public Image Background;
	public Image Miss;
	public TextMeshProUGUI Label;

	public void SetOutcome(Outcome o)
	{
		// Every call first restores the background and hides the miss icon, so switching away from
		// Miss shows the background again.
		Background.gameObject.SetActive(true);
		Miss.gameObject.SetActive(false);

		switch(o)
		{
			case Outcome.Blocked:
				Background.color = new Color32(0, 74, 211, 255);
				Label.color = new Color(1.0f, 1.0f, 1.0f, 0.65f);
				Label.text = "B";
				break;

			case Outcome.Miss:
				Background.gameObject.SetActive(false);
				Miss.gameObject.SetActive(true);
				Label.text = string.Empty;
				break;

			case Outcome.Score2:
				Background.color = new Color32(255, 198, 10, 255);
				Label.color = Color.white;
				Label.text = "2";
				break;

			case Outcome.Score3:
				Background.color = new Color32(255, 198, 10, 255);
				Label.color = Color.white;
				Label.text = "3";
				break;

			case Outcome.Steal:
				Background.color = new Color32(97, 0, 175, 255);
				Label.color = new Color(1.0f, 1.0f, 1.0f, 0.65f);
				Label.text = "S";
				break;

			case Outcome.Pending:
				Background.color = new Color32(51, 51, 51, 255);
				Label.text = string.Empty;
				break;

			case Outcome.None:
				// Same grey as Pending, but with an alpha of 40 out of 255, so unused slots appear
				// faint.
				Background.color = new Color32(51, 51, 51, 40);
				Label.text = string.Empty;
				break;

			default:
				break;
		}

		if(o != Outcome.None && o != Outcome.Pending)
		{
			// DOTween punch: scale briefly swings toward twice the size and settles back over 0.4
			// seconds.
			transform.DOPunchScale(Vector3.one * 2, 0.4f);
		}
	}

	protected void Awake()
	{
		SetOutcome(Outcome.None);
	}
}
