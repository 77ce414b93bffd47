/*
 * Drives one strategy button: how it looks when selected, and whether the button and its behaviour
 * component accept input.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StrategyToggle : MonoBehaviour {
    public TMPro.TextMeshProUGUI Title;
    public Button Button;
    public GameObject SelectedHighlight;
    public GenericButtonBehaviour ButtonBehaviour;

    private Sequence _selectedSeq;

    public void UpdateSelected(bool selected, bool doPunch = false) {
        // A selected toggle turns off its Button component so it cannot be clicked again; an
        // unselected one is dimmed to 0.75 alpha and titled white instead of yellow.
        Button.enabled = !selected;
        Button.GetComponent<Image>().color = TC.Util.ColorWithAlpha(Color.white, selected ? 1.0f : 0.75f);
        SelectedHighlight.SetActive(selected);

        Title.color = TC.Util.ColorWithAlpha(selected ? Color.yellow : Color.white, 1.0f);
    }

    public void Disable() {
        Button.enabled = false;
        Button.interactable = false;
        ButtonBehaviour.enabled = false;
    }

    public void Enable() {
        Button.enabled = true;
        Button.interactable = true;
        ButtonBehaviour.enabled = true;
    }
}
