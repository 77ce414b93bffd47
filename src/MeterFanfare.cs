/*
 * Drives a banner that slides up to y = 40 when shown and back to its resting y = -40 when hidden.
 * Show resets it to green with blank text. CountdownHandler then receives 2, 1 and 0, showing "GET
 * READY", then the play-specific prompt, and finally hiding the banner.
 */
using DG.Tweening;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Common.Extensions;


	public class MeterFanfare : MonoBehaviour
	{
		public Image Background;
		public TextMeshProUGUI Label;

		public PlayType PlayType { get; set; }

		private Tweener _moveTween;

		public void CountdownHandler( int timeLeft )
		{
			// Any value other than 2, 1 or 0 leaves the banner unchanged.
			switch( timeLeft )
			{
				case 2:
					Label.text = "GET READY";
					break;
				case 1:
					// Each colour and text choice tests PlayType != Defense: any play that is
					// not defense gets the first value of each pair, and its text is "SHOOT!".
					Background.color = PlayType != PlayType.Defense ? new Color32( 35, 51, 83, 255 ) : new Color32( 80, 0, 0, 255 );
					Label.color = PlayType != PlayType.Defense ? new Color32( 0, 234, 255, 255 ) : new Color32( 255, 0, 0, 255 );
					Label.text = PlayType != PlayType.Defense ? "SHOOT!" : "DEFEND!";
					break;
				case 0:
					Hide();
					break;
			}
		}

		public void Show()
		{
			if( _moveTween != null )
			{
				// Stops any earlier slide where it stands, so the new move starts from the current
				// position.
				_moveTween.Kill( false );
			}

			Background.color = new Color32( 0, 80, 47, 255 );
			Label.color = new Color32( 12, 255, 0, 255 );
			Label.text = "";
			_moveTween = transform.DOLocalMoveY( 40, 0.5f ).SetEase( Ease.OutBack );
		}

		public void Hide()
		{
			if( _moveTween != null )
			{
				_moveTween.Kill( false );
			}

			_moveTween = transform.DOLocalMoveY( -40, 0.25f );
		}

		protected void Start()
		{
			transform.localPosition = new Vector3( 0, -40, 0 );
		}
	}
