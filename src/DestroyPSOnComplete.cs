using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Destroys its GameObject once no child ParticleSystem has live particles, checking every
/// PollingDelay seconds after a first wait of DelayBeforePolling.
/// </summary>
public class DestroyPSOnComplete : MonoBehaviour
{
	public float DelayBeforePolling = 0.5f;
	public float PollingDelay = 0.25f;


	protected void OnEnable()
	{
		// Stopping by name first means re-enabling never leaves two monitors running; this needs
		// the string form used in both calls.
		StopCoroutine("MonitorParticles");
		StartCoroutine("MonitorParticles");
	}


	private IEnumerator MonitorParticles()
	{
		yield return new WaitForSeconds(this.DelayBeforePolling);

		var waitForSeconds = new WaitForSeconds(this.PollingDelay);
		var particleSystems = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>());
		while (true)
		{
			yield return waitForSeconds;

			// A system dropped at zero particles is never checked again, even if it would emit
			// later.
			particleSystems.RemoveAll(x => x.particleCount == 0);

			if (particleSystems.Count == 0)
			{
				ObjMgr.Instance.Destroy(gameObject);
				yield break;
			}
		}
	}
}
