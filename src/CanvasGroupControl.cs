/*
 * Fades a CanvasGroup in or out over half a second and toggles its input. Hide turns off
 * interaction and raycast blocking, and Show restores whatever the group had at Awake. The
 * returned YieldInstruction lets a coroutine wait for the fade, and it is null when the change is
 * not animated.
 */
using UnityEngine;
using DG.Tweening;

using Common.Extensions;


	[RequireComponent( typeof( CanvasGroup ) )]
	public class CanvasGroupControl : MonoBehaviour
	{
		private CanvasGroup _cg;
		private bool _interactable;
		private bool _blocksRaycasts;

		public YieldInstruction Hide(bool animate = true)
		{
			_cg.interactable = false;
			_cg.blocksRaycasts = false;

			if( animate )
			{
				return DOTween.To( () => _cg.alpha, x => _cg.alpha = x, 0, .5f ).WaitForCompletion();
			}
			else
			{
				_cg.alpha = 0f;
			}

			return null;
		}

		public YieldInstruction Show(bool animate = true)
		{
			_cg.interactable = _interactable;
			_cg.blocksRaycasts = _blocksRaycasts;

			if( animate )
			{
				return DOTween.To( () => _cg.alpha, x => _cg.alpha = x, 1, .5f ).WaitForCompletion();
			}
			else
			{
				_cg.alpha = 1f;
			}

			return null;
		}

		protected void Awake()
		{
			// The settings are cached here so Show restores the inspector values instead of
			// forcing input on. Hide and Show need this to have run first.
			_cg = GetComponent<CanvasGroup>();
			_interactable = _cg.interactable;
			_blocksRaycasts = _cg.blocksRaycasts;
		}
	}
