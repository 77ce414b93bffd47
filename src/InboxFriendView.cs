/*
 * Displays one friend's details panel. Show fills in the name, presence, picture and a ranking
 * summary, and enables the challenge button only for online friends. The back button hides the
 * panel, and the challenge button passes the friend's Id to OnChallengeCallback, which the owner
 * must assign before any click.
 */
using OBDALIA.Utils;
using System;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityEngine.UI;
using TMPro;

public class InboxFriendView : MonoBehaviour
{
	public Peer FriendData { get; protected set; }
	public PresenceStatus StatusData { get; protected set; } 

	public TextMeshProUGUI UserName;
	public TextMeshProUGUI UserStatus;
	public TextMeshProUGUI Body;
	public RawImage ProfilePic;
	public Image StatusIcon;
	public Color OnlineColour;
	public Button Back;
	public Button Challenge;
	public Image Tint;
	public LoadingBar LoadingBar;

	public Action<string> OnChallengeCallback;

	/// <summary>
	/// Listeners are attached once per component; the tint and loading bar start hidden.
	/// </summary>
	private void Awake() {
		Back.onClick.AddListener(OnBack);
		Challenge.onClick.AddListener(OnChallenge);

		Tint.gameObject.SetActive(false);
		LoadingBar.gameObject.SetActive(false);
	}
	
	public void Show(Peer friend, Texture profilePic, PresenceStatus status) {
		this.gameObject.SetActive(true);
		this.FriendData = friend;
		this.StatusData = status;
		this.ProfilePic.texture = profilePic;
		
		if (status == PresenceStatus.ONLINE) {
			this.StatusIcon.color = OnlineColour;
			this.Challenge.interactable = true;
		}
		else {
			this.StatusIcon.color = Color.white;
			this.Challenge.interactable = false;
		}

		this.UserName.text = friend.Profile.Name;
		this.UserStatus.text = status.ToString();

		var rank = friend.Ranking;
		// Despite its name this is total games played; with none the percentage is 0 instead of a
		// division by zero, e.g. 3 wins and 1 loss give 100*3/4 = 75, shown as "75.0%".
		var wins = rank.Wins + rank.Losses;
		var winPct = (wins != 0) ? 100.0f * rank.Wins / wins : 0.0f;
		var body = String.Format("{0}\nRank: {1}\nStars: {2}\nRecord: {3}-{4}\nWin Pct: {5:0.0}%", rank.Title, rank.Rank, rank.Stars, rank.Wins, rank.Losses, winPct);
		this.Body.text = body;
	}

	public void Hide() {
		this.gameObject.SetActive(false);
	}

	protected void OnBack() {
		Hide();
	}

	protected void OnChallenge() {
		if (StatusData == PresenceStatus.ONLINE) {
			OnChallengeCallback(FriendData.Id);
		}
	}
}
