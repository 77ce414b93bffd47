/*
 * Defines the deck page layout settings and a deck manager page that holds player cards. Create
 * loads the page prefab, copies the page manager's layout and drag settings into a
 * BaseCardPageConfig, and resets the rotation. CreateCardSlot then picks a slot prefab by card
 * type. Owned instances, and null data, get a PlayerCardInstancePageSlot; blank, logo and other
 * player cards get a PlayerCardPageSlot.
 */
using UnityEngine;
using CCGKit;
using CCGKit.NBAEngine;
using OBDALIA.NBAEngine.Models;

public class DeckPagesConfig
{
    /// <summary>
    /// By default a page holds six cards in two columns.
    /// </summary>
    public int CardPageMax = 6;
    public int ColumnCount = 2;
    public Vector2 CellSpacing;
    public bool IsDraggingEnabled = true;
    public bool ShowCountTabs;
}

public class PlayerCardPage : DeckManagerCardPage
{
    /// <summary>
    /// These names match the last segment of the resource paths loaded below.
    /// </summary>
    public const string PLAYER_CARD_PAGE_PREFAB = "PlayerCardPage";
    public const string PLAYER_PAGE_SLOT_PREFAB = "PlayerPageSlot";
    public const string PLAYER_LOGO_SLOT_PREFAB = "PlayerPageLogoSlot";
    public const string PLAYER_PAGE_INSTANCE_SLOT_PREFAB = "PlayerPageInstanceSlot";

    public static PlayerCardPage Create(DeckManagerPages cardPageManager)
    {        
        // Create card page.
        var instance = ObjMgr.InstantiateResource("Prefabs/DeckManager/PlayerCardPage");
        var page = instance.GetComponent<PlayerCardPage>();
                
        var config = cardPageManager.GetConfig();
        // Only the column count, spacing, drag and count-tab settings are copied from the
        // manager's config.
        page.Init(new BaseCardPageConfig {
            PageManager = cardPageManager,
            ColumnCount = config.ColumnCount,
            CellSpacing = config.CellSpacing,
            IsDraggingEnabled = config.IsDraggingEnabled,
            ShowCountTabs = config.ShowCountTabs
        });
        
        // Reset rotation.
        instance.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

        return page;
    }

    protected override ICardPageSlot CreateCardSlot(ICardData cardData)
    {
        ICardPageSlot slot = null;
        GameObject obj = null;

        // PlayerBlankCard and PlayerLogoCard derive from PlayerCard, so they are tested before the
        // general PlayerCard case. If that order changes, they fall into the PlayerCard branch.
        if (cardData is PlayerBlankCard)
        {
            obj = ObjMgr.InstantiateResource("Prefabs/DeckManager/PlayerPageSlot");
            slot = obj.GetComponent<PlayerCardPageSlot>();
        }
        else if (cardData is PlayerLogoCard)
        {
            obj = ObjMgr.InstantiateResource("Prefabs/DeckManager/PlayerPageLogoSlot");
            slot = obj.GetComponent<PlayerCardPageSlot>();
        }
        else if (cardData is PlayerCardInstance || cardData == null)
        {
            obj = ObjMgr.InstantiateResource("Prefabs/DeckManager/PlayerPageInstanceSlot");
            slot = obj.GetComponent<PlayerCardInstancePageSlot>();
        }
        else if (cardData is PlayerCard)
        {
            obj = ObjMgr.InstantiateResource("Prefabs/DeckManager/PlayerPageSlot");
            slot = obj.GetComponent<PlayerCardPageSlot>();
        }

        // Card types that match no branch return null.
        return slot;
    }
}
