/*
 * Shows a flash-sale banner for the first cached product whose sale is active, and hides itself
 * when there is none. Awake picks the icon and caption from that sale, parses its DeepLink string
 * into _link, and attaches OnButtonTap only when the result is not none. The tap then opens the
 * matching popup, dialog or store.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.ObjectRegistry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TC.Data;

using Newtonsoft.Json;
using OBDALIA.Renrevel;
using TC.Tools;
using OBDALIA.Contests;



public class FlashSaleUI : MonoBehaviour
{

    public TextMeshProUGUI Text;
    public Button Button;

    /// <summary>
    /// Matched case-insensitively against the sale's DeepLink string, so "Store" selects store.
    /// </summary>
    public enum DeepLink
    {
        none,
        store,
        currency,
        league,
        season
    }


    public Image SaleIcon;
    public Image BasicIcon;
    public Image EliteIcon;
    public Image SeasonIcon;

    protected DeepLink _link;

    void Awake()
    {
        // SeasonIcon is stored under two keys, so the loop below can switch it on for one key and
        // off for the other.
        var iconMap = new Dictionary<string, Image>();
        iconMap.Add("default", this.SaleIcon);
        iconMap.Add("basic_pack", BasicIcon);
        iconMap.Add("elite_pack", EliteIcon);
        iconMap.Add("season_pack", SeasonIcon);
        iconMap.Add("seasons", SeasonIcon);

        var products = DataCache.Find<Product>().ToList();
        // With several active sales, only the first in DataCache's order is shown.
        var saleProd = products.FirstOrDefault(x => x.Data != null && x.Data.Sale != null && x.Data.Sale.IsActive == true);

        if (saleProd == null) //can't find one to show
        {
            this.gameObject.SetActive(false);
            return;
        }

        var found = false;
        foreach (var iter in iconMap)
        {
            if (iter.Key == saleProd.Data.Sale.IconType)
            {
                found = true;
                iter.Value.gameObject.SetActive(true);
            }
            else
            {
                iter.Value.gameObject.SetActive(false);
            }
        }
        if (!found)
        {
            SaleIcon.gameObject.SetActive(true);
        }
        else
        {
            // Dictionary order is not fixed, so for "season_pack" the "seasons" entry may turn the
            // shared SeasonIcon off after it was turned on; this step re-enables the matched
            // image.
            iconMap[saleProd.Data.Sale.IconType].gameObject.SetActive(true);
        }

        _link = DeepLink.none;
        try {
            // A null string throws ArgumentNullException and an unknown name throws
            // ArgumentException; both end as none.
            _link = (DeepLink)Enum.Parse(typeof(DeepLink), saleProd.Data.Sale.DeepLink, true);
        }
        catch(Exception) {
            _link = DeepLink.none;
        }

        if(_link != DeepLink.none) {
            this.Button.onClick.AddListener(OnButtonTap);
        }

        if(!string.IsNullOrEmpty(saleProd.Data.Sale.Text))
            this.Text.text = saleProd.Data.Sale.Text;
        else
            this.Text.text = "FLash sale!";
    }

    public void OnButtonTap()
    {
        switch (_link)
        {
            case DeepLink.currency:
                PopupManager.Instance.Display<bool, bool>(PopupManagerViews.CURRENCY_PURCHASE_VIEW, true);
                break;
            case DeepLink.league:
                DialogManager.Instance.Display<LeagueChallengeView.Input, bool>(DialogManagerViews.LEAGUE_CHALLENGE_VIEW, new LeagueChallengeView.Input());
                break;
            case DeepLink.season:
                var service = Registry.Find<ISeasonsService>();
                // If the service is not ready the tap does nothing; otherwise the season view
                // opens when a season is active, and the season purchase dialog opens when none
                // is.
                if (service.IsReady)
                {
                    if (service.ActiveSeason != null)
                    {
                        DialogManager.Instance.Display<SeasonView.Input, bool>(DialogManagerViews.SEASON_VIEW, new SeasonView.Input() { ComingFromGame = false });
                    }
                    else
                    {
                        DialogManager.Instance.Display<bool, bool>(DialogManagerViews.SEASON_PURCHASE_VIEW, true);
                    }
                }
                break;
            case DeepLink.store:
                StartCoroutine(OpenStore());
                break;
        }

    }

    /// <summary>
    /// Packs are refreshed only after the store dialog's coroutine completes, not when the store
    /// opens.
    /// </summary>
    protected IEnumerator OpenStore()
    {
        var tracker = DialogManager.Instance.Display<StoreDialogData, bool>(DialogManagerViews.STORE_DIALOG, null);
        yield return tracker.DialogCoroutine; //wait for it to re-close

        var inventoryService = Registry.Find<IInventoryService>();
        inventoryService.RefreshPacks();
    }
}
