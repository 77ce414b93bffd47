/*
 * Waits until the end of the first frame, then activates every object in ObjectsToActivate.
 */
using System.Collections;
using UnityEngine;

public class DelayedGameObjectActivate : MonoBehaviour
{
	public GameObject[] ObjectsToActivate;

	private IEnumerator Start()
	{
		yield return new WaitForEndOfFrame();
		GameObject[] objectsToActivate = ObjectsToActivate;
		foreach (GameObject go in objectsToActivate)
		{
			go.SetActive(true);
		}
	}
}
