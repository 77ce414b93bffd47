/*
 * Looks up its own GameObject's ParticleSystem each time it is enabled.
 */
using UnityEngine;

public class PlayPSOnEnable : MonoBehaviour
{
	protected void OnEnable()
	{
		var ps = this.GetComponent<ParticleSystem>();
	}
}
