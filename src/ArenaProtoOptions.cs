/*
 * Shows one style option's name and description and, when its button is clicked, passes that
 * option back through the callback given to Configure.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ArenaProtoOptions : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Descrption;
    public Button SelectButton;

    protected ArenaPrototype.Style.Option _option;
    protected System.Action<ArenaPrototype.Style.Option> _selectCallback;

    public void Configure(ArenaPrototype.Style.Option option, System.Action<ArenaPrototype.Style.Option> selectCallback)
    {
        _option = option;
        _selectCallback = selectCallback;

        Title.text = option.Name;
        Descrption.text = option.Description;

        // Clearing first keeps a reconfigured entry from stacking listeners and firing the
        // callback twice per click.
        SelectButton.onClick.RemoveAllListeners();
        SelectButton.onClick.AddListener(OnSelect);
    }

    protected void OnSelect()
    {
        _selectCallback(_option);
    }
}
