/*
 * Holds the label that ArenaRewardUIController.BindAsCurrency fills with "+amount".
 */
using TMPro;
using UnityEngine;

public class ArenaRewardCoinIcon : MonoBehaviour
{
  public TextMeshProUGUI Text;
}
