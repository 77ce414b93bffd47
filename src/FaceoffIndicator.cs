/*
 * Shows a match-up counter while the game is in the faceoff phase and hides it in any other phase,
 * driven by GamePhaseUpdated messages received while enabled.
 */
using TC;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;

public class FaceoffIndicator : MonoBehaviour
{
    #region Framework Methods

    protected void OnEnable()
    {
        Messenger.AddListener<GamePhase>("GamePhaseUpdated", OnGamePhaseUpdated);
    }

    protected void OnDisable()
    {
        Messenger.RemoveListener<GamePhase>("GamePhaseUpdated", OnGamePhaseUpdated);
    }

    protected void Start()
    {
        // It starts hidden without animation until a faceoff phase arrives.
        GetComponent<CanvasGroupControl>().Hide(false);
    }

    #endregion

    #region Helper Methods

    private void OnGamePhaseUpdated(GamePhase phase)
    {
        if(phase == GamePhase.Faceoff)
        {
            // FaceoffIndex counts from zero, so index 0 shows as "1/5".
            Label.text = string.Format("match-up\n<size=60>{0}/5</size>", StateHandler.Instance.State.FaceoffIndex + 1);
            GetComponent<CanvasGroupControl>().Show();
        }
        else
        {
            GetComponent<CanvasGroupControl>().Hide();
        }
    }

    #endregion

    #region Fields

    public TextMeshProUGUI Label;

    #endregion
}
