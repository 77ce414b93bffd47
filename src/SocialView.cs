/*
 * Social panel that lists friends with live presence and unhidden server messages, and opens a
 * detail view for either. Configure resets the layout, shifts the panel 220 units left, and wires
 * the close button, the detail views and the Facebook row. OnDisplay fills both sections and
 * slides the panel back to its stored position, and AnimateOut slides it left over 0.2 seconds.
 * While the view is enabled, presence updates add or refresh friend rows. The result is NONE
 * unless the Facebook connect button sets FACEBOOK before closing.
 */
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Account;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class SocialView : BaseView<SocialViewData, ProviderType>, IObjectRegistryClient
{
	public Button CloseButton;
	public RawImage ProfilePicture;
	public TextMeshProUGUI UserName;
	public TextMeshProUGUI UserStatus;

	public GameObject FacebookConnectRow;
	public Button FacebookConnectButton;

	public InboxFriendSection FriendSection;
	public InboxFriendView FriendView;

	public InboxMessageSection MessageSection;
	public InboxMessageView MessageView;

	[ObjectRegistryDependency]
	protected IPresenceService _presenceService;

	[ObjectRegistryDependency]
	protected IServerMessageInbox _serverMessageInbox;

	[ObjectRegistryDependency]
	protected ISocialNetworkService _socialNetworkService;

	[ObjectRegistryDependency]
	protected IAuthenticationService _authService;

	[ObjectRegistryDependency]
	protected IAccountService _accountService;

	/// <summary>
	/// Position recorded in Configure before the slide-in offset; both animations move relative to
	/// it.
	/// </summary>
	private Vector3 _originalPos;
	
	protected override bool DoesAndroidBackButtonForceClose() { return true; }

	public override void Awake() {
		base.Awake();
		this.InjectObjectRegistryDependencies();
	}

	public void OnEnable() {
		// Paired with OnDisable so the handler is attached only while the view is active.
		this._presenceService.FriendStatusUpdated += OnFriendStatusUpdated;
	}

	public void OnDisable() {
		this._presenceService.FriendStatusUpdated -= OnFriendStatusUpdated;
	}

	public override void Configure(SocialViewData data)
	{
		base.Configure(data);

		var rectTransform = this.transform as RectTransform;
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;
		rectTransform.localScale = Vector3.one;

		// Must be read before the offset below, or the slide-in target would be the shifted
		// position.
		_originalPos = transform.localPosition;
		var pos = _originalPos - new Vector3(220,0,0);
		transform.localPosition = pos;

		_result = ProviderType.NONE;
		this.CloseButton.onClick.AddListener(OnClose);

		FriendView.OnChallengeCallback = OnChallenge;
		FriendView.Hide();

		// Accepting a message closes the whole social view, not just the message view.
		MessageView.OnAcceptCallback = OnClose;
		MessageView.Hide();

		ConfigureHeader();
		ConfigureFacebookRow();
	}

	public void OnChallenge(string opponentId) {
		// The caller's challenge callback is optional; the view closes whether or not one was
		// supplied.
		if (_data.OnChallengeCallback != null) {
			_data.OnChallengeCallback(opponentId);
		}

		OnClose();
	}

	public override void OnDisplay(bool firstAppearance) {
		// Runs on every display; friend rows already present are skipped through HasFriendRow.
		ConfigureFriendsSection();
		ConfigureMessagesSection();
		
		DOTween.To(()=> transform.localPosition, x=> transform.localPosition = x, _originalPos,0.2F);
	}

	protected void ConfigureFacebookRow() {
		FacebookConnectRow.SetActive(false);
		// The connect row appears only when signed in and not yet linked to Facebook.
		if (_authService.AuthStatus == AuthenticationStatus.SUCCESS && !_socialNetworkService.IsAuthenticated(ProviderType.FACEBOOK)) {
			FacebookConnectRow.SetActive(true);
			FacebookConnectButton.onClick.AddListener(OnFacebook);
		}
	}

	protected void ConfigureHeader() {
		UserName.text = Account.Instance.Profile.Name;
		ProfilePicture.texture = _accountService.AccountPicture;
	}

	protected void ConfigureMessagesSection() {
		foreach(var msg in _serverMessageInbox.ActiveMessages) {
			if(!msg.Hidden) {
				MessageSection.AddMessageRow(msg, OnMessage);
			}
		}			
	}

	protected void ConfigureFriendsSection() {
		var statuses = _presenceService.FriendStatuses;
		// Each entry maps a network to its friends; the inner key is the Peer and the value its
		// presence.
		foreach (var kv in statuses) {
			var networkFriends = kv.Value;

			foreach (var kv2 in networkFriends) {
				var friend = kv2.Key;
				var status = kv2.Value;

				if (!FriendSection.HasFriendRow(friend)) {
					FriendSection.AddFriendRow(friend, status, OnFriend);
					OBDALIA.Utils.Logger.Log.Invoke(String.Format("Friend: {0} - {1}", friend.Profile.Name, status.ToString()));
				}
			}
		}
	}

	protected void OnFriendStatusUpdated(Peer friend, PresenceStatus status) {
		if (FriendSection.HasFriendRow(friend)) {
			FriendSection.UpdateFriendRow(friend, status);
			OBDALIA.Utils.Logger.Log.Invoke(String.Format("Status Updated: {0} - {1}", friend.Profile.Name, status.ToString()));
		}
		else {
			FriendSection.AddFriendRow(friend, status, OnFriend);
			OBDALIA.Utils.Logger.Log.Invoke(String.Format("Friend: {0} - {1}", friend.Profile.Name, status.ToString()));
		}

		// Refreshes the open detail panel only when it shows the same friend, matched by Id.
		if (FriendView.gameObject.activeSelf && friend.Id == FriendView.FriendData.Id) {
			FriendView.Show(friend, FriendSection.GetFriendPicture(friend), status);
		}
	}

	protected void OnFacebook()
	{
		_result = ProviderType.FACEBOOK;
		Close();
	}

	protected void OnMessage(ServerMessage message) {
		MessageView.Show(message);
	}

	protected void OnFriend(Peer friend, PresenceStatus status) {
		FriendView.Show(friend, FriendSection.GetFriendPicture(friend), status);
	}
	
	public override void WillDestroy()
	{
		// Nothing to do
	}
	
	public override IEnumerator AnimateOut() {
		DOTween.To(()=> transform.localPosition, x=> transform.localPosition = x, _originalPos - new Vector3(500,0,0),0.2F).SetEase(Ease.OutExpo);
		// Waits for the tween's duration so the caller continues only after the slide has
		// finished.
		yield return new WaitForSeconds(0.2F);
	}

	public void OnClose( ) {
		Registry.Find<AudioManager>().PlaySound( AudioSourceEnum.BUTTONCLICK);
		Close();
	}
}
