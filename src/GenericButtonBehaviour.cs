/*
 * Adds tap feedback to a Selectable. A pointer down plays a click sound and shrinks a target, and
 * a pointer up scales it back. With DisableFastTapping, presses within TapWaitTime of the last
 * accepted one are ignored.
 */
using Common.Extensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TC;
using ObjectRegistry = OBDALIA.ObjectRegistry;


	[RequireComponent( typeof( Selectable ) )]
	public class GenericButtonBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public Transform ShrinkTarget;

		public bool PlayAudioOnTap = true;
		public bool ShrinkSizeOnTap = true;
		public float ShrinkSize = .95f;
		public bool DisableFastTapping = true;
		public float TapWaitTime = .5f;

		private Selectable _selectable;
		private float _timeOfLastClick;
		private Vector3 _originalScale;

		
		private void Awake()
		{
			_selectable = GetComponent<Selectable>();
		}

		private void Start()
		{
			ApplyButtonBehaviours();

			if( ShrinkSizeOnTap )
			{
				// Read only after ApplyButtonBehaviours, because ShrinkTarget may be null until
				// that call fills it in.
				_originalScale = ShrinkTarget.localScale;
			}
		}

		private void ApplyButtonBehaviours()
		{
			if( ShrinkSizeOnTap )
			{
				// Turns off the Selectable's built-in transition so the shrink is the only visual
				// response.
				_selectable.transition = Selectable.Transition.None;

				//Do this in Start because the transform might not be initialized in Awake
				if( ShrinkTarget == null )
				{
					ShrinkTarget = _selectable.transform;
				}
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if( _canClick )
			{
				_timeOfLastClick = Time.time;

				// play click sound
				if( PlayAudioOnTap )
				{
					ObjectRegistry.Registry.Find<AudioManager>().PlaySound( AudioSourceEnum.BUTTONCLICK );
				}

				// do scale animation
				if( ShrinkSizeOnTap )
				{
					ShrinkTarget.DOScale( ShrinkSize * _originalScale, 0.05f );
				}

				if( DisableFastTapping )
				{
					_selectable.interactable = true;
				}
			}
			else
			{
				// A press inside the wait window switches the Selectable off, and the next press
				// after the window switches it back on in the branch above.
				if( DisableFastTapping )
				{
					_selectable.interactable = false;
				}
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if( ShrinkSizeOnTap )
			{
				// Runs even for a rejected press and returns the target to its cached scale.
				ShrinkTarget.DOScale( _originalScale, 0.05f );
			}
		}

		private bool _canClick
		{
			get
			{
				// With TapWaitTime 0.5 and the last accepted press at 10.0 s, a press at 10.3 s is
				// rejected and one at 10.6 s is accepted.
				return !DisableFastTapping || Time.time - _timeOfLastClick > TapWaitTime;
			}
		}
	}
