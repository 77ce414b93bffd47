/*
 * Waits each frame until the static data service reports ready, then calls SpawnPlayerCard and
 * SpawnActionCard, and calls both again whenever space is pressed.
 */
using System.Collections;
using OBDALIA.ObjectRegistry;
using UnityEngine;

public class CardViewSandboxTEST : MonoBehaviour
{
    public GameObject cardsParent;

    private IEnumerator Start()
    {
        var staticData = Registry.Find<IStaticDataService>();
        while (!staticData.IsReady)
        {
            yield return null;
        }

        SpawnPlayerCard();
        SpawnActionCard();
    }

    private void SpawnPlayerCard()
    {

    }

    private void SpawnActionCard()
    {

    }
    

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            SpawnPlayerCard();
            SpawnActionCard();
        }
    }
}
