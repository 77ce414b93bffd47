/*
 * One arc of the meter. Its logical centre is CurrentRotation, and its image fill and rotation
 * offset both follow the current size. The arc therefore spans CurrentRotation ± size × 180
 * degrees, which is the same window IsHit tests. Sizes pass through SIZE_SCALER and can be
 * tweened, so hit tests during a resize use the in-between size.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

using Common.Extensions;


	[Serializable]
	public class MultiHitMeterSection
	{
		/// <summary>
		/// 132/1080 ≈ 0.122, so a meter size of 0.5 becomes 0.061, a half-width of about 11
		/// degrees.
		/// </summary>
		private static float SIZE_SCALER = 132 / 1080f;
		public RectTransform Transform;

		public Image Image;

		public Vector3 RotationSizeOffset { get; private set; }
		public Vector3 CurrentRotation { get; private set; }

		private Tweener _tweener;
		private float _currentSize;

		private bool _isEnabled = true;

		public void Position( Vector3 rotation )
		{
			CurrentRotation = rotation;
			Transform.localEulerAngles = CurrentRotation + RotationSizeOffset;
		}

		public void SetEnabled( bool enabled )
		{
			_isEnabled = enabled;
			// SampleMeter reads this flag, so hits on a disabled section score as misses. The
			// object is hidden as well.
			Transform.gameObject.SetActive( enabled );
		}

		public bool IsEnabled()
		{
			return _isEnabled;
		}

		public void ZeroSize( bool animate = true )
		{
			SetSize( 0, animate );
		}

		public void SetSize( float size, bool animate = true )
		{
			size *= SIZE_SCALER;

			if( animate )
			{
				if( _tweener != null )
				{
					// Stops the earlier resize where it is, so the new tween starts from the
					// current size.
					_tweener.Kill( false );
				}

				_tweener = DOTween
					.To( () => _currentSize,
						 x => UpdateSize( x ),
						 size, .5f )
					.SetEase( Ease.Linear );
			}
			else
			{
				UpdateSize( size );
			}
		}

		private void UpdateSize( float size )
		{
			_currentSize = size;

			// The same value sets both the rotation offset and the fill, which keeps the filled
			// arc centred on CurrentRotation.
			RotationSizeOffset = Vector3.forward * _currentSize * 180;
			Image.fillAmount = _currentSize;

			Transform.localEulerAngles = CurrentRotation + RotationSizeOffset;
		}

		public void SetColor( Color c, bool animate = true )
		{
			if( animate )
			{
				Image.DOColor( c, .5f );
			}
			else
			{
				Image.color = c;
			}
		}

		public bool IsHit( Vector3 rotation, bool flashIfHit = true )
		{
			// Subtracts the fill offset to recover the centre. DeltaAngle keeps the comparison
			// correct across the 0/360 wrap.
			float section = Transform.localEulerAngles.z - RotationSizeOffset.z;
			float sectionSize = _currentSize * 180;

			float distance = Mathf.Abs( Mathf.DeltaAngle( rotation.z, section ) );
			bool hit = distance < sectionSize;

			if( hit )
			{
				if( flashIfHit )
				{
					Flash();
				}
			}

			return hit;
		}

		public void Flash()
		{
			// Fades from white back to the current colour; a colour tween still running is
			// completed first so its end colour is the target.
			Image.DOKill( true );
			Color c = Image.color;
			Image.color = Color.white;
			SetColor( c );
		}
	}
