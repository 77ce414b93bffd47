/*
 * Removes its own GameObject, and with it the flash, once OnFlashDone is called.
 */
using UnityEngine;

using Common.Extensions;


	public class CameraFlash : MonoBehaviour
	{
		public void OnFlashDone()
		{
			Destroy (gameObject);
		}
	}
