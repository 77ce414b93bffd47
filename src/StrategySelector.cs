/*
 * Lets the local player choose man-to-man or zone defense and then confirm the choice. Picking a
 * button dims the earlier choice to half-alpha white, highlights the new one, sends the strategy
 * to the local controller and enables Ready. Finish ends the turn, and showing and hiding go
 * through the CanvasGroupControl on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using TC;

public class StrategySelector : MonoBehaviour
{
    public Button ReadyButton;

    public Button M2M;
    public Button Zone;

    Button _selected;

    public void Show(bool animate = true)
    {
        GetComponent<CanvasGroupControl>().Show(animate);
    }

    public void Hide(bool animate = true)
    {
        GetComponent<CanvasGroupControl>().Hide(animate);
    }

    public void ChooseStrategy(Button button)
    {
        if (_selected != null)
        {
            _selected.GetComponent<Image>().color = Util.ColorWithAlpha(Color.white, 0.5f);
        }
        _selected = button;
        _selected.GetComponent<Image>().color = Color.white;
        // Any button other than Zone, including M2M, counts as man-to-man.
        UserGameController.Local.SelectDefensiveStrategy(button == Zone ? DefensiveStrategy.Zone : DefensiveStrategy.ManToMan);
        ReadyButton.GetComponent<Image>().color = Color.white;
        ReadyButton.enabled = true;
    }

    public void Finish()
    {
        UserGameController.Local.FinalizeTurn();
    }
}
