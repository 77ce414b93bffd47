/*
 * A button slot that shows its data's name in upper case and, when tapped, runs the callback from
 * that data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AddPlaybookSlot : MonoBehaviour {
    public GameObject Sheen;
    public TMPro.TextMeshProUGUI Name;
    public Button Button;

    private AddPlaybookSlotData _data;
    private Action _callback;

    public void Populate(AddPlaybookSlotData data) {
        _data = data;

        Name.text = data.ButtonName.ToUpper();

        // Clearing first means a reused slot keeps a single OnTap listener after each Populate.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(OnTap);

        _callback = _data.Callback;
    }
    
    public void OnTap() {
        // A null callback makes the tap do nothing.
        _callback?.Invoke();
    }
}

public class AddPlaybookSlotData {
    public Action Callback;
    public string ButtonName;
}
