using UnityEngine;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;
using OBDALIA.Embedded;
using OBDALIA.Data;
using TC.Data;
using OBDALIA.ObjectRegistry;
using CoreExtensions;

/// <summary>
/// Shows one card full size; the card Id must match exactly one of a player card or an action card.
/// </summary>
public abstract class BaseFullCardView<TInput,TOutput> : BaseView<TInput,TOutput>
	where TInput : BaseFullCardViewInput {

	public Transform CardContainer;
	protected const float _magicScaleNumber = 350.0f;
	protected const string _uiCameraLayer = "PopupManager";
	protected PlayerCardUIController _playerCardController;
	protected ActionCardUIController _actionCardController;
	
	public override void Configure (TInput data)
	{
		base.Configure (data);
		var parentTransform = base.gameObject.GetComponent<RectTransform> ();
		// Zero size delta makes the view fill its stretched anchors.
		parentTransform.sizeDelta = Vector2.zero;
		parentTransform.transform.localScale = Vector3.one;
	}

	protected virtual void CreateCardView() {
		var playerCard = DataCache.Find<PlayerCard> (_data.CardId);
		var actionCard = DataCache.Find<ActionCard> (_data.CardId);
		// An Id found in both tables or in neither is logged as an error and no card is created.
		if (playerCard != null && actionCard == null) {
			_playerCardController = CardFactory.Instance.CreatePlayerCard (playerCard, CardViewType.Full, CardContainer, Vector3.zero, ViewDynamics.CardFacing.Up);
			_playerCardController.ViewTransform.localScale = Vector3.one;
		} else if (actionCard != null && playerCard == null) {
			_actionCardController = CardFactory.Instance.CreateActionCard (actionCard, CardViewType.Full, CardContainer, Vector3.zero, ViewDynamics.CardFacing.Up);
			_actionCardController.ViewTransform.localScale = Vector3.one;
		} else {
			Debug.LogError("Trying to create a full card view with a bad card id. [" + _data.CardId +"]");
		}
		// Moves the card onto the layer named here so that layer's camera renders it.
		CardContainer.gameObject.SetLayerRecursively (LayerMask.NameToLayer (_uiCameraLayer));
		// Card models are rotated 270 degrees about X and scaled by 350 to appear at UI size.
		CardContainer.eulerAngles = new Vector3(270.0f, 0.0f, 0.0f);
		CardContainer.transform.localScale = Vector3.one * _magicScaleNumber;
	}
	
	public override void OnDisplay(bool firstAppearance) {
		// The card is built only on first display, so redisplays don't create duplicates.
		if (firstAppearance) {
			CreateCardView();
		}
	}

	/// <summary>
	/// Both controllers are released here since either one may have been created.
	/// </summary>
	public override void WillDestroy ()
	{
		Registry.Find<AudioManager> ().PlaySound( AudioSourceEnum.BUTTONCLICK);
		if (_playerCardController != null) {
			_playerCardController.Destroy ();
		}
		if (_actionCardController != null) {
			_actionCardController.Destroy();
		}
	}
}

public class BaseFullCardViewInput {
	public string CardId;
	public float AlphaOvveride = 0.9F;
}
