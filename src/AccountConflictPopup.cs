/*
 * Shows a yes/no popup saying another account is already linked to the player's sign-in provider
 * profile, and stores the choice as the view's boolean result. Configure builds the message from
 * the data's provider type and wires both buttons. Each button handler sets _result to true or
 * false before calling Close.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using OBDALIA.Renrevel.Account;
using TMPro;
using OBDALIA.ObjectRegistry;

public class AccountConflictPopup : BaseView<AccountConflictPopupData, bool>
{
    public TextMeshProUGUI MessageLabel;

    public Button ConfirmButton;
    public Button CancelButton;

    public override void Configure(AccountConflictPopupData data)
    {
        base.Configure(data);

        // With a zero sizeDelta the rect matches its anchor area exactly, and the scale is reset
        // so the popup is not shrunk or enlarged by how it was instantiated.
        RectTransform rectTrans = this.gameObject.GetComponent<RectTransform>();
        rectTrans.sizeDelta = Vector2.zero;
        rectTrans.transform.localScale = Vector3.one;

        MessageLabel.text = string.Format("Another account has been found that is already linked to your {0} profile. Would you like to switch?", data.ProviderType.ToString());

        ConfirmButton.onClick.AddListener(OnConfirmPressed);
        CancelButton.onClick.AddListener(OnCancelPressed);
    }

    public void OnConfirmPressed()
    {
        _result = true;

        Close();
    }

    public void OnCancelPressed()
    {
        _result = false;

        Close();
    }

    public override void OnDisplay(bool firstAppearance)
    {

    }

    public override void WillDestroy()
    {

    }
}
