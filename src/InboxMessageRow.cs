/*
 * Shows one clickable inbox row with a message's title. Initialize stores the click callback and
 * wires the button, Configure sets the message that a click passes on, and Height and YPosition
 * let a parent stack rows by editing the RectTransform.
 */
using OBDALIA.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InboxMessageRow : MonoBehaviour
{
	public ServerMessage MessageData { get; protected set; }
	public Action<ServerMessage> OnClickCallback { get; protected set;}

	public TextMeshProUGUI Subject;
	public Image Icon;
	public Button ClickButton;

	/// <summary>
	/// Looked up on every access rather than cached.
	/// </summary>
	protected RectTransform _rectTransform { get { return GetComponent<RectTransform>(); } }
	public float Height {
		get { 
			return _rectTransform.sizeDelta.y;
		}
		set {
			var size = _rectTransform.sizeDelta;
			size.y = value;
			_rectTransform.sizeDelta = size;
		}
	}
	public float YPosition {
		set {
			var pos = _rectTransform.anchoredPosition;
			pos.y = value;
			_rectTransform.anchoredPosition = pos;
		}
	}

	/// <summary>
	/// The message argument is not stored here; MessageData is set only by Configure.
	/// </summary>
	public void Initialize(ServerMessage message, Action<ServerMessage> onClickCallback) {
		OnClickCallback = onClickCallback;
		ClickButton.onClick.AddListener(OnClick);
	}

	public void Configure(ServerMessage message) {
		MessageData = message;
		Subject.text = message.Title;
	}

	protected void OnClick() {
		OnClickCallback(MessageData);
	}

}
