/*
 * Builds a collapsible inbox list. Rows are created from a Resources prefab, stacked downward
 * below the header, keyed by message Id and counted in the title. Clicking the header toggles
 * between showing every row at the accumulated height and collapsing to the header's original
 * height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InboxMessageSection : MonoBehaviour
{
	protected const string MESSAGE_ROW_PATH = "Prefabs/DialogUI/Misc/InboxMessageRow";

	public Image StatusIcon;
	public TextMeshProUGUI MessageCount;
	public Button ClickButton;
	public RectTransform Header;
	public LayoutElement Layout;
	public float Spacing;

	protected bool _open;
	protected int _messageCount;
	protected Dictionary<string, InboxMessageRow> _messageList;
	protected float _totalHeight;
	/// <summary>
	/// Header height captured in Awake, used as the collapsed size and as the first row's offset.
	/// </summary>
	protected float _minHeight;

	private void Awake() {
		_messageList = new Dictionary<string, InboxMessageRow>();
		_open = false;
		_minHeight = Header.sizeDelta.y;
		_totalHeight = _minHeight;
		Layout.minHeight = _minHeight;
		ClickButton.onClick.AddListener(OnClick);
		UpdateTitle();
	}

	protected void UpdateTitle() {
		MessageCount.text = String.Format("INBOX -  <#FF0000>{0} MESSAGES", _messageCount);
	}

	public void AddMessageRow(ServerMessage message, Action<ServerMessage> onClickCallback) {
		var row = CreateMessageRow(message, onClickCallback);

		row.transform.SetParent(this.transform);
		row.transform.SetAsLastSibling();
		row.transform.localScale = Vector3.one;
		row.transform.localPosition = Vector3.zero;
		// Each row is placed at the running height before the total grows, e.g. header 60, spacing
		// 10, row 40: first row at -60 and total 110, second row at -110 and total 160.
		row.YPosition = -_totalHeight;
		_totalHeight += Spacing + row.Height;

		// Dictionary.Add throws on a duplicate Id, and by then the row has already been created
		// and parented.
		_messageList.Add(message.Id, row);
		_messageCount++;
		UpdateTitle();

		// New rows follow the current open state, so a row added while collapsed stays hidden.
		row.gameObject.SetActive(_open);
	}

	public void UpdateMessageRow(ServerMessage message) {
		if (HasMessgaeRow(message)) {
			var row = _messageList[message.Id];
			UpdateTitle();
			row.Configure(message);
		}
	}

	public bool HasMessgaeRow(ServerMessage message) {
		return _messageList.ContainsKey(message.Id);
	}

	protected InboxMessageRow CreateMessageRow(ServerMessage message, Action<ServerMessage> onClickCallback) {			
		var obj = ObjMgr.Instance.InstantiateFromResources(MESSAGE_ROW_PATH);

		var script = obj.GetComponent<InboxMessageRow>();
		script.Initialize(message, onClickCallback);
		script.Configure(message);

		return script;
	}

	protected void OnClick() {
		_open = !_open;

		// The status icon is rotated 0 degrees when open and 90 when closed.
		var arrowRotation = (_open) ? 0 : 90;
		Layout.minHeight = (_open) ? _totalHeight : _minHeight;

		var size = Header.sizeDelta;
		size.y = (_open) ? _totalHeight : _minHeight;
		Header.sizeDelta = size;

		StatusIcon.transform.eulerAngles = new Vector3(0.0f, 0.0f, arrowRotation);
		foreach (var row in _messageList.Values)
			row.gameObject.SetActive(_open);
	}
}
