/*
 * Shows a single server message's subject and body. Accept starts a coroutine that covers the
 * panel with a tint and loading bar while the injected inbox service accepts the message. It then
 * hides the view and calls OnAcceptCallback, which must be assigned.
 */
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using CoreExtensions;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InboxMessageView : MonoBehaviour
{
	public ServerMessage MessageData { get; protected set; }

	public TextMeshProUGUI Subject;
	public TextMeshProUGUI Body;
	public Button Back;
	public Button Accept;
	public LoadingBar LoadingBar;
	public Image Tint;

	public Action OnAcceptCallback;

	[ObjectRegistryDependency]
	protected IServerMessageInbox _serverMessageInbox;

	private void Awake() {
		// Injection happens before any button can start AcceptHandler, which needs
		// _serverMessageInbox.
		Registry.InjectDependencies(this);

		Back.onClick.AddListener(OnBack);
		Accept.onClick.AddListener(OnAccept);
		
		Tint.gameObject.SetActive(false);
		LoadingBar.gameObject.SetActive(false);
	}
	
	public void Show(ServerMessage message) {
		this.gameObject.SetActive(true);
		this.MessageData = message;
		this.Subject.text = message.Title;
		this.Body.text = message.Message;
	}

	public void Hide() {
		this.gameObject.SetActive(false);
	}

	protected void OnBack() {
		Hide();
	}

	protected void OnAccept() {
		StartCoroutine(AcceptHandler());
	}

	protected IEnumerator AcceptHandler() {
		this.Tint.gameObject.SetActive(true);
		this.LoadingBar.gameObject.SetActive(true);

		yield return this.WaitFor(_serverMessageInbox.AcceptMessage(MessageData));
		
		this.Tint.gameObject.SetActive(false);
		this.LoadingBar.gameObject.SetActive(false);	
		Hide();
		// The callback fires only after the overlay is cleared and the view hidden.
		OnAcceptCallback();
	}
}
