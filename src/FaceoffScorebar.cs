/*
 * Per-side score text slots under a CanvasGroup that starts fully transparent and fades to alpha 1
 * or 0 over one second. It listens for GamePhaseUpdated only while enabled.
 */
using DG.Tweening;
using TC;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;

using Messenger = TC.Messenger;

public class FaceoffScorebar : MonoBehaviour
{
	public TextMeshProUGUI[] LocalSlots;
	public TextMeshProUGUI[] RemoteSlots;

	public CanvasGroup Group;

	public void Show()
	{
		DOTween.To(() => Group.alpha, x => Group.alpha = x, 1, 1);
	}

	public void Hide()
	{
		DOTween.To(() => Group.alpha, x => Group.alpha = x, 0, 1);
	}

	protected void Start()
	{
		Group.alpha = 0;
	}

	protected void OnEnable()
	{
		Messenger.AddListener<GamePhase>("GamePhaseUpdated", OnGamePhaseUpdated);
	}

	protected void OnDisable()
	{
		Messenger.RemoveListener<GamePhase>("GamePhaseUpdated", OnGamePhaseUpdated);
	}

	private void OnGamePhaseUpdated(GamePhase phase)
	{
		
	}
}
