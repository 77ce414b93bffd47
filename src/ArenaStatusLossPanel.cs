/*
 * Shows one cross per loss, up to three. For example, a LossCount of 2 activates CrossOne and
 * CrossTwo only.
 */
using UnityEngine;

public class ArenaStatusLossPanel : MonoBehaviour
{
  public GameObject CrossOne;
  public GameObject CrossTwo;
  public GameObject CrossThree;

  public void Configure(ArenaSession arenaSession)
  {
    CrossOne.SetActive(arenaSession.LossCount > 0);
    CrossTwo.SetActive(arenaSession.LossCount > 1);
    CrossThree.SetActive(arenaSession.LossCount > 2);
  }
}
