/*
 * Shows the session's win count, using "Win" only for exactly one, so zero reads "0 Wins".
 */
using UnityEngine;
using TMPro;

public class ArenaStatusWinPanel : MonoBehaviour {

  public TextMeshProUGUI                   WinCount;
  public TextMeshProUGUI                   WinText;

  public void Configure(ArenaSession arenaSession) {
    WinCount.text = arenaSession.WinCount.ToString();
    WinText.text  = arenaSession.WinCount == 1 ? "Win" : "Wins";
  }

}
