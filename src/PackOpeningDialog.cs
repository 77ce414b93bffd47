/*
 * Fills a text box with the cards from an opened pack, player cards first and then action cards.
 * Each group is sorted by descending rarity and capped at 250 lines, and the dismiss button closes
 * the dialog.
 */
using System.Text;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;


/// <summary>
/// Dialog to show the contents of a pack after purchasing and opening.
/// </summary>
public class PackOpeningDialog : BaseView<Test_Pack, bool>
{
    public TextMeshProUGUI TextPackContents;
    public Button ButtonDismiss;


    public override void Configure(Test_Pack data)
    {
        base.Configure(data);
        RectTransform rt = this.transform as RectTransform;
        // Zero offsets stretch the dialog to fill its parent rect.
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        rt.localScale = Vector3.one;

        StringBuilder sb = new StringBuilder("Player Cards:\n");
        // Sorts the pack's own list in place, highest rarity first.
        this.Data.PlayerCards.Sort((x, y) => y.Rarity.CompareTo(x.Rarity));
        foreach (PlayerCardInstance c in this.Data.PlayerCards.GetRange(0, Mathf.Min(250, data.PlayerCards.Count)))
        {
            // Falls back to Name when DisplayName is null or empty.
            string name = string.IsNullOrEmpty(c.DisplayName) ? c.Name : c.DisplayName;
            sb.AppendFormat("{0} (Rarity: {1})", name, c.Rarity).AppendLine();
        }

        sb.AppendLine();
        sb.AppendLine("Action Cards:");
        this.Data.ActionCards.Sort((x, y) => y.Rarity.CompareTo(x.Rarity));
        foreach (ActionCardInstance c in this.Data.ActionCards.GetRange(0, Mathf.Min(250, data.ActionCards.Count)))
        {
            sb.AppendFormat("{0} (Rarity: {1})", c.Name, c.Rarity).AppendLine();
        }

        TextPackContents.text = sb.ToString();

        ButtonDismiss.onClick.AddListener(OnDismissPressed);
    }
        
    public override void OnDisplay(bool firstAppearance)
    {
    }    

    public override void WillDestroy()
    {
    }


    private void OnDismissPressed()
    {
        this.Close();
    }


}
