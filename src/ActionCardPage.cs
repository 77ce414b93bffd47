/*
 * Loads the action card page prefab from Resources and builds its slots, picking one of two slot
 * prefabs by the type of card data each slot will hold. Create copies column count, spacing, drag
 * and count tab settings from the page manager's config into a BaseCardPageConfig before Init
 * runs.
 */
using UnityEngine;
using OBDALIA.MELTANIAEngine.Models;
using OBDALIA.NBAEngine.Models;

public class ActionCardPage : DeckManagerCardPage
{
  public const string ACTION_CARD_PAGE_PREFAB        = "ActionCardPage";
  public const string ACTION_PAGE_SLOT_PREFAB        = "ActionPageSlot";
  public const string ACTION_PAGE_INSTANCE_SLOT_PREFAB = "ActionPageInstanceSlot";

  //Create the page, used externally
  public static ActionCardPage Create(DeckManagerPages cardPageManager)
  {
    // The path resolves to "Prefabs/DeckManager/ActionCardPage", and the prefab must carry an
    // ActionCardPage component or GetComponent returns null.
    var objReference = ObjMgr.InstantiateResource("Prefabs/DeckManager/" + ACTION_CARD_PAGE_PREFAB);
    var page = objReference.GetComponent<ActionCardPage>();
    var config = cardPageManager.GetConfig();
    var pageConfig = new BaseCardPageConfig { ColumnCount = config.ColumnCount,
                                              CellSpacing = config.CellSpacing,
                                              PageManager = cardPageManager,
                                              IsDraggingEnabled = config.IsDraggingEnabled,
                                              ShowCountTabs = config.ShowCountTabs };
    page.Init(pageConfig);

    return page;
  }

  protected override ICardPageSlot CreateCardSlot(ICardData cardData)
  {
    ICardPageSlot pageSlot = null;
    GameObject objReference = null;
    // Null data gets the instance slot prefab, so empty slots are instance slots, and the instance
    // test runs before the ActionCard test. Any other data type leaves pageSlot null, so null is
    // returned.
    if (cardData is ActionCardInstance || cardData == null)
    {
        objReference = ObjMgr.InstantiateResource("Prefabs/DeckManager/" + ACTION_PAGE_INSTANCE_SLOT_PREFAB);
        pageSlot = objReference.GetComponent<ActionCardInstancePageSlot>();
    }
    else if (cardData is ActionCard)
    {
        objReference = ObjMgr.InstantiateResource("Prefabs/DeckManager/" + ACTION_PAGE_SLOT_PREFAB);
        pageSlot = objReference.GetComponent<ActionCardPageSlot>();
    }

    return pageSlot;
  }
}
