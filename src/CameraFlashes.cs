/*
 * Runs NumFlashes independent loops. Each loop waits a random time, spawns the flash prefab as a
 * child at a random spot inside this RectTransform, waits until that flash has destroyed itself,
 * and then starts again.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

using Common.Extensions;
using UnityEngine.UI;


	public class CameraFlashes : MonoBehaviour
	{
		public GameObject CameraFlashPrefab;
		public int NumFlashes = 4;
		public float MinWait = 0.5f;
		public float MaxWait = 3f;
		public float MinScale = 0.5f;

		private void Start()
		{
			for( int i = 0; i < NumFlashes; i++ )
			{
				StartCoroutine( StartFlash() );
			}
		}

		private IEnumerator StartFlash()
		{
			yield return new WaitForSeconds( GetWaitTime() );
			if( gameObject != null )
			{
				GameObject go = Instantiate( CameraFlashPrefab );
				CameraFlash flash = go.GetComponent<CameraFlash>();
				flash.transform.SetParent( transform, true );
				flash.transform.localPosition = GetPosition();
				// Scales by a random factor between MinScale and 1, so with MinScale 0.5 a flash
				// is between half and full prefab size.
				flash.transform.localScale = flash.transform.localScale * ( MinScale + Random.value * ( 1 - MinScale ) );

				// Unity's null comparison reports a destroyed object as null, which ends this
				// wait.
				while( flash != null && flash.gameObject != null )
				{
					yield return null;
				}
			}

			// Starts a fresh coroutine instead of looping, so each chain keeps at most one live
			// flash.
			StartCoroutine( StartFlash() );
		}

		private float GetWaitTime()
		{
			// The result is uniform in [MinWait, MaxWait]. With the defaults, a random value of
			// 0.5 gives 0.5 + 0.5 × 2.5 = 1.75 seconds.
			return MinWait + Random.value * ( MaxWait - MinWait );
		}

		private Vector3 GetPosition()
		{
			// Needs a RectTransform. The point lies within half the rect's size of the local
			// origin, so a 200×100 rect gives x in [-100, 100] and y in [-50, 50].
			RectTransform t = transform as RectTransform;
			var width = t.rect.width * 0.5f;
			var height = t.rect.height * 0.5f;
			var xDir = Random.value < 0.5f ? 1 : -1;
			var yDir = Random.value < 0.5f ? 1 : -1;

			width *= Random.value * xDir;
			height *= Random.value * yDir;

			return new Vector3( width, height, 0 );
		}
	}
