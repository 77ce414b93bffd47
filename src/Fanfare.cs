using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short announcement over the game: the jump ball's winner, or whose ball it is.
/// </summary>
public static class Fanfare
{
    public enum FanfareType
    {
        Player1,
        Player2,
        LocalShoot,
        RemoteShoot
    }

    private const float DURATION = 1.5f;
    private static readonly string[] Messages = { "YOU WIN THE JUMP BALL", "OPPONENT WINS THE JUMP BALL", "YOUR BALL", "OPPONENT'S BALL" };

    /// <summary>
    /// Shows the message under the parent (the game UI by default) and waits until it is gone.
    /// </summary>
    public static YieldInstruction Show(FanfareType type, RectTransform parent = null)
    {
        var fanfare = new GameObject("Fanfare");
        fanfare.transform.SetParent(parent != null ? parent : GameUI.Instance.transform, false);
        fanfare.AddComponent<Text>().text = Messages[(int)type];
        Object.Destroy(fanfare, DURATION);
        return new WaitForSeconds(DURATION);
    }
}
