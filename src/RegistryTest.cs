/*
 * Registry test component: it injects the static-data service in Awake, then logs a warning once a
 * second for as long as it exists.
 */
using System.Collections;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using Logger = OBDALIA.Utils.Logger;

public class RegistryTest : MonoBehaviour, IObjectRegistryClient
{
    [ObjectRegistryDependency]
    protected IStaticDataService _staticData;

    public void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    public IEnumerator Start()
    {
        while(true) {

            Logger.LogWarning("RegistryTest Start Loop");

            yield return new WaitForSeconds(1f);

        }
    }
}
