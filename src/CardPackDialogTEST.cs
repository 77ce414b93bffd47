/*
 * A test scene driver for card pack dialogs. It waits until the static data service is ready, can
 * reset the test player account, and wires three buttons to popups and dialogs before refreshing
 * the inventory collections. The store button opens a store dialog with dummy data. When that
 * dialog ends, the test player's player cards and action cards are written into a text field,
 * highest rarity first. The space key also opens the purchase verification popup, and the extra
 * button shows a playbook selection dialog.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CoreExtensions;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using UnityEngine.UI;

public class CardPackDialogTEST : MonoBehaviour, IObjectRegistryClient
{
    /// <summary>
    /// When set, Start resets the test player account after static data is ready and before any
    /// button is wired.
    /// </summary>
    public bool WipeAccountOnStart;

    public Button OpenStoreButton;
    public Button OpenPurchasePopupButton;
    public Text AccountCardList;
    public Button ExtraButton;

    /// <summary>
    /// Filled by InjectObjectRegistryDependencies in Awake, so it is set before Start or any button
    /// handler runs.
    /// </summary>
    [ObjectRegistryDependency]
    protected IDeckService _deckService;

    private void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    private IEnumerator Start()
    {
        var staticData = Registry.Find<IStaticDataService>();
        // Polls once per frame, so the buttons stay unwired until static data reports ready.
        while (!staticData.IsReady)
        {
            yield return null;
        }

        if (WipeAccountOnStart)
        {
            TestGamePlayerUtils.Reset();
        }

        OpenStoreButton.onClick.AddListener(SpawnStoreDialog);
        OpenPurchasePopupButton.onClick.AddListener(SpawnVerifyingPurchasePopup);
        ExtraButton.onClick.AddListener(OnExtraButtonPressed);
        
        // Start ends only after the inventory collections refresh completes.
        yield return this.WaitFor(
            Registry.Find<IInventoryService>().RefreshCollections()
        );
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space)) SpawnVerifyingPurchasePopup();
    }

    private void OnExtraButtonPressed()
    {
        var decks = _deckService.GetActionCardDecks().ToList();
        // Only decks holding exactly 12 items are offered; a deck with 11 or 13 items is left out.
        PopupManager.Instance.Display<PlaybookSelectDialogData, ActionCardDeck>(PopupManagerViews.PLAYBOOK_SELECT_DIALOG, new PlaybookSelectDialogData { ActionCardDecks = decks.FindAll(x => x.Items.Count == 12) });
    }

    private void SpawnVerifyingPurchasePopup()
    {
        StartCoroutine(TrackPurchasePopupCo());
    }

    private IEnumerator TrackPurchasePopupCo()
    {
        // Returns without opening a second popup while one is already shown.
        if (PopupManager.Instance.HasView) yield break;

        var popup = PopupManager.Instance.Display<VerifyingPurchasePopupData, bool>(
            PopupManagerViews.VERIFYING_PURCHASE_POPUP, null);
        
        yield return popup.DialogCoroutine;
        
        Debug.Log("Purchase verification result: " + popup.DialogOutput);
    }

    private void SpawnStoreDialog()
    {
        StartCoroutine(TrackStoreDialogCo());
    }

    private IEnumerator TrackStoreDialogCo()
    {
        if (DialogManager.Instance.HasView) yield break;

        var storeDialogData = new StoreDialogData();
        storeDialogData.UseDummyData = true;

        var storeDialog =
            DialogManager.Instance.Display<StoreDialogData, bool>(DialogManagerViews.STORE_DIALOG, storeDialogData);
        
        yield return storeDialog.DialogCoroutine;
        
        // Runs only after the store dialog's coroutine ends, so the list is built from the account
        // state at that point.
        PopulateAccountCardList();
    }

    private void PopulateAccountCardList()
    {
        // Player Cards
        List<PlayerCardInstance> playerCards = TestGamePlayerUtils.Player.PlayerCards.Items;
        List<ActionCardInstance> actionCards = TestGamePlayerUtils.Player.ActionCards.Items;

        // Sorts the account's own lists in place, in descending rarity, so a rarity of 3 is listed
        // before a rarity of 1.
        playerCards.Sort((x, y) => y.Rarity.CompareTo(x.Rarity));
        actionCards.Sort((x, y) => y.Rarity.CompareTo(x.Rarity));
        
        var listString = new StringBuilder();

        //Player
        listString.AppendFormat("Player Cards: {0}", playerCards.Count).AppendLine();
        // Lists at most the first 250 cards: with 400 cards the count line still says 400, but
        // only 250 names follow.
        var playerCardList = playerCards.GetRange(0, Mathf.Min(250, TestGamePlayerUtils.Player.PlayerCards.Items.Count));
        playerCardList.ForEach(x =>
        {
            listString.AppendFormat("{0}, Rarity: {1}", x.Name, x.Rarity).AppendLine();
        });

        listString.AppendLine();

        //Action
        listString.AppendFormat("Action Cards: {0}", actionCards.Count).AppendLine();

        var actionCardList = actionCards.GetRange(0, Mathf.Min(250, TestGamePlayerUtils.Player.ActionCards.Items.Count));
        actionCardList.ForEach(x =>
        {
            listString.AppendFormat("{0}, Rarity: {1}", x.Name, x.Rarity).AppendLine();
        });

        AccountCardList.text = listString.ToString();
    }
}
