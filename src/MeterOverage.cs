/*
 * Slides a counter panel from its resting y = -60 down to y = -140 on Show, and back up on Hide.
 * UpdateCount changes the number and gives it a short scale punch.
 */
using DG.Tweening;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;

using Common.Extensions;


	public class MeterOverage : MonoBehaviour
	{
		public TextMeshProUGUI Count;
		public PlayType PlayType { get; set; }

		private Tweener _moveTween;

		public void UpdateCount(int count)
		{
			Count.text = count.ToString();
			Count.transform.DOPunchScale(Vector3.one * 1.1f, 0.25f, 1);
		}

		public void Show( int count )
		{
			if( _moveTween != null )
			{
				// Kills the earlier slide in place so two moves never compete for the position.
				_moveTween.Kill( false );
			}

			Count.text = count.ToString();

			_moveTween = transform.DOLocalMoveY( -140, 0.5f ).SetEase( Ease.OutBack );
		}

		public void Hide()
		{
			if( _moveTween != null )
			{
				_moveTween.Kill( false );
			}

			_moveTween = transform.DOLocalMoveY( -60, 0.25f );
		}

		protected void Start()
		{
			Count.text = string.Empty;
			transform.localPosition = new Vector3( 0, -60, 0 );
		}
	}
