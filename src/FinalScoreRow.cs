/*
 * Holds the two score labels and backgrounds for a single final-score row.
 */
using UnityEngine.UI;
using UnityEngine;

public class FinalScoreRow : MonoBehaviour {
    public Image User1Background;
    public Image User2Background;

    public TMPro.TextMeshProUGUI User1Score;
    public TMPro.TextMeshProUGUI User2Score;
}
