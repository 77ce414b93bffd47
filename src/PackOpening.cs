/*
 * Drives the pack opening screen: it waits for authentication, fills a scrollable tray of
 * draggable pack slots from the inventory service, and opens a pack when one is dropped on the
 * drop zone. A drop reaches OnPackDropped and then OnPackOpened through the drop zone's callbacks.
 * OnPackOpenedCo plays the opening animation while the server request runs, and animation events
 * from PackOpeningAnimationEventHandler spawn the cards and tear the animation down. The
 * _allowPackDrop flag gates the drag and drop callbacks; it is cleared while a pack opens and set
 * again after an error or once every revealed card is tapped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using OBDALIA.Renrevel.Pack;
using OBDALIA.ObjectRegistry;
using UnityEngine.Events;
using CoreExtensions;

public class PackOpening : MonoBehaviour, IObjectRegistryClient
{
    /// <summary>
    /// Horizontal local distance between tray slots, used both to place new slots and to offset the
    /// container when scrolling; scroll index 2 shifts the container 3.2 units left.
    /// </summary>
    private const float TRAY_SLOT_SPACING = 1.6f;

    public Camera Camera;
    public Button BackButton;
    public TextMeshProUGUI CurrencyBalanceLabel;
    public Button CurrencyButton;
    public Button SettingsButton;
    public Button StoreButton;
    public Button DoneButton;
    public GameObject LoadingSpinner;
    public GameObject[] DisableWhenDialogActive;
    public TextMeshProUGUI TrayCallToAction;
    public TextMeshProUGUI NoPacksText;
    public GameObject TraySlotPrefab;
    public Transform TraySlotsContainer;
    public Button ScrollAheadBtn;
    public Button ScrollBackBtn;

    public GameObject PackOpenPrefab;
    public Transform PackOpenParent;
    public PackOpeningMainDropZone DropZone;
    public PackContentsAnimator ContentsAnimator;
    public ParticleSystem CalloutEffect;
    public CanvasGroup PackOpeningTint;

    // we need to keep track of the incoming cards to determine when to allow dropping a new one
    private HashSet<PackContentsItem> _flippedCards = new HashSet<PackContentsItem>();
    /// <summary>
    /// Slot components in tray order; the index matches the slot index given to each DraggablePack,
    /// and UpdateTrayCo grows or trims the list to the number of valid pack stacks.
    /// </summary>
    protected List<PackTraySlot> TraySlots;

    /// <summary>
    /// Card count of the last opened pack; OnCardTapped compares the number of distinct tapped
    /// cards against it before drops are allowed again.
    /// </summary>
    private int _numCardsToFlip;
    /// <summary>
    /// Gates the Android escape key; it is false while a pack opens, while the store dialog is up,
    /// and until the tutorial is complete.
    /// </summary>
    private bool _canExit;
    /// <summary>
    /// Set once in Start; when true, leaving the screen loads MainMenu instead of returning to the
    /// previous scene.
    /// </summary>
    private bool _startedSceneInTutorial;
    /// <summary>
    /// False until the tray first loads and while a pack is being opened; the drag, drop and open
    /// callbacks return early while it is false.
    /// </summary>
    private bool _allowPackDrop;
    /// <summary>
    /// Set when the tutorial is unfinished at start, and then keeps the Done button hidden after
    /// all cards are flipped.
    /// </summary>
    private bool _startingFTUEInPacks;
    /// <summary>
    /// Container position at scroll index zero, recorded in Awake before any scrolling.
    /// </summary>
    private Vector3 _traySlotsStartingPos;
    private int _scrollIndex;

    /// <summary>
    /// Filled by InjectObjectRegistryDependencies in Awake, so these services are usable from
    /// OnEnable and Start onward.
    /// </summary>
    [ObjectRegistryDependency]
    protected IAuthenticationService _authService;
    [ObjectRegistryDependency]
    protected IAccountService _accountService;
    [ObjectRegistryDependency]
    protected IInventoryService _inventoryService;
    [ObjectRegistryDependency]
    protected IStaticDataService _staticDataService;

    public void Awake()
    {
        // Injection has to come first because Unity calls OnEnable right after Awake, and OnEnable
        // subscribes to _accountService.
        this.InjectObjectRegistryDependencies();
        TraySlots = new List<PackTraySlot>();
        _traySlotsStartingPos = TraySlotsContainer.localPosition;
        _scrollIndex = 0;
    }

    public void Update()
    {
        // pressing 'esc' on android should exit the Pack Opening screen.
        // Intentionally not checking AuthenticationManager.Instance.IsLoggingIn here
        // because the user can hit exit from either the auth screen or the Pack Opening screen
        if (Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape) && _canExit)
        {
            SceneTransition.ReturnToPreviousScene();
        }
    }

    // Use this for initialization
    public IEnumerator Start()
    {
        BackButton.onClick.AddListener(OnBack);
        StoreButton.onClick.AddListener(OnStorePressed);
        SettingsButton.onClick.AddListener(OnSettingsPressed);
        CurrencyButton.onClick.AddListener(OnCurrency);

        // The drop zone reports the drop first and then the open; both handlers re-check
        // _allowPackDrop.
        DropZone.OpenPackCallback = OnPackOpened;
        DropZone.HandleDropCallback = OnPackDropped;
        NoPacksText.gameObject.SetActive(false);
        TrayCallToAction.gameObject.SetActive(false);

        // Hiding the tint instantly also moves the tray slots to the Interactable layer and stops
        // the tint from blocking raycasts.
        StartCoroutine(HidePackOpeningTint(true));

        DoneButton.onClick.AddListener(OnDonePressed);

        // Removing before adding prevents a duplicate subscription.
        ContentsAnimator.CardTapCallback -= OnCardTapped;
        ContentsAnimator.CardTapCallback += OnCardTapped;

        // Tray loading waits for authentication to reach SUCCESS, checked once per frame.
        while (_authService.AuthStatus != AuthenticationStatus.SUCCESS)
        {
            yield return null;
        }

        // Drops stay disabled until the whole tray refresh has finished building the slots.
        yield return StartCoroutine(UpdateTrayCo());

        //no longer waiting for the pack opening scene to finish loading
        SceneTransition.WaitForScene = false;
        _allowPackDrop = true;

        // An incomplete tutorial blocks the Android exit and makes later exits go to MainMenu.
        var tuts = Registry.Find<ITutorialTracker>();
        _canExit = tuts.HasCompletedTutorial();
        _startedSceneInTutorial = !_canExit;

        if (!tuts.HasCompletedTutorial())
        {
            _startingFTUEInPacks = true;
            StoreButton.gameObject.SetActive(false);
            SettingsButton.enabled = false;
            SettingsButton.interactable = false;
            CurrencyButton.enabled = false;
            CurrencyButton.interactable = false;
            BackButton.enabled = false;
            BackButton.interactable = false;
        }


        // The drag pointer is shown until packs1 is marked, which OnPackDropped does on the first
        // drop.
        if (!tuts.HasSeenStep("packs1", false))
        {
            DragPackFTUE();
        }

        // If packs2 is already seen, packs3 is marked too; it is the same step TapCardsFTUEPacks2
        // marks after its first message.
        if (tuts.HasSeenStep("packs2", false))
        {
            tuts.MarkStepAsSeen("packs3");
        }
    }

    private void OnBack()
    {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        ReturnToPreviousScene();
    }

    /// <summary>
    /// The subscription follows the enabled state, so no handler stays on the service while this
    /// component is disabled.
    /// </summary>
    public void OnEnable()
    {
        _accountService.AccountUpdated += OnAccountUpdated;
    }

    public void OnDisable()
    {
        _accountService.AccountUpdated -= OnAccountUpdated;
    }

    protected void OnCurrency()
    {
        PopupManager.Instance.Display<bool, bool>(PopupManagerViews.CURRENCY_PURCHASE_VIEW, true);
    }

    private void OnDonePressed()
    {
        StartCoroutine(HidePackOpeningTint());
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        ContentsAnimator.ClearOldCards();
        DoneButton.gameObject.SetActive(false);

        // Counts the packs left across all slots: with none left the screen exits; if any slot is
        // at zero, the tray is rebuilt, which drops the empty slots; otherwise the tray stays as
        // it is.
        int totalRemaining = 0;
        bool foundEmptySlot = false;
        foreach (var slot in TraySlots)
        {
            totalRemaining += slot.Quantity;
            if (slot.Quantity == 0)
            {
                foundEmptySlot = true;
            }
        }

        if (totalRemaining < 1)
        {
            ReturnToPreviousScene();
        }
        else if (foundEmptySlot)
        {
            StartCoroutine(UpdateTrayCo());
        }
    }

    private void ReturnToPreviousScene()
    {
        // Scenes entered during the tutorial stop looping sounds and load MainMenu; all others go
        // back through the scene transition history.
        if (_startedSceneInTutorial)
        {
            var audioManager = Registry.Find<AudioManager>();
            audioManager.KillAllLoopingSounds();
            SceneTransition.LoadScene("MainMenu");
        }
        else
        {
            SceneTransition.ReturnToPreviousScene();
        }
    }

    private void OnSettingsPressed()
    {
        DialogManager.Instance.Display<bool, bool>(DialogManagerViews.OPTIONS_VIEW, true);
    }

    private void OnAccountUpdated(Account account)
    {
        // A null account is ignored, and the label keeps its last value.
        if(account != null)
        {
            CurrencyBalanceLabel.text = account.Currencies.Common.ToString();
        }
    }

    IEnumerator AnimateSpinner()
    {
        LoadingSpinner.SetActive(true);
        // Spins 300 degrees per second about the forward axis until the coroutine is stopped;
        // UpdateTrayCo keeps the handle and stops it.
        while (true)
        {
            LoadingSpinner.transform.Rotate(Vector3.forward * Time.deltaTime * -300);
            yield return null;
        }
    }

    public void ScrollAhead()
    {
        // The highest index leaves the last three slots in view; with 5 packs maxIndex is 2, so
        // the container can move at most 3.2 units left.
        int maxIndex = _inventoryService.CardPacks.Count - 3;
        _scrollIndex = Mathf.Min(_scrollIndex + 1, maxIndex);
        UpdateScrollButtons();
        Scroll();
    }

    public void ScrollBack()
    {
        _scrollIndex = Mathf.Max(_scrollIndex - 1, 0);
        UpdateScrollButtons();
        Scroll();
    }

    void UpdateScrollButtons()
    {
        var packCount = _inventoryService.CardPacks.Count;
        // Ahead shows only when there are more than three packs and slots remain to the right;
        // back shows only when the tray is scrolled.
        ScrollAheadBtn.gameObject.SetActive(_scrollIndex < packCount - 3 && packCount > 3);
        ScrollBackBtn.gameObject.SetActive(_scrollIndex > 0);
    }

    void Scroll()
    {
        var target = _traySlotsStartingPos;
        target.x -= _scrollIndex * TRAY_SLOT_SPACING;
        // Killing the running tween first stops rapid taps from stacking moves; the latest target
        // is then reached over 0.5 seconds.
        TraySlotsContainer.DOKill();
        TraySlotsContainer.DOLocalMove(target, 0.5f);
    }

    /// <summary>
    /// Refreshes packs and creates pack trays for each slot.
    /// </summary>
    IEnumerator UpdateTrayCo()
    {
        var trayCo = StartCoroutine(AnimateSpinner());

        // The account and then the packs are refreshed in order before CardPacks is read;
        // collections are refreshed without waiting.
        yield return this.WaitFor(_accountService.RefreshAccount());
        yield return this.WaitFor(_inventoryService.RefreshPacks());
        _inventoryService.RefreshCollections();

        int slot = 0;
        int numCardsRemaining = 0;

        // Clear slot pos in case we're scrolled to the right
        TraySlotsContainer.localPosition = _traySlotsStartingPos;
        // Reset together with the position so the scroll buttons match the unscrolled tray.
        _scrollIndex = 0;

        // how many slots will we put this new stack in?
        foreach (var kvp in _inventoryService.CardPacks)
        {
            // A null or empty stack is logged and skipped without using a slot, so slot indices
            // stay contiguous.
            if (kvp.Value == null || kvp.Value.Length == 0)
            {
                Debug.LogError(string.Format("Invalid card pack: \"{0}\" length: {1}",
                    kvp.Key,
                    kvp.Value != null ? kvp.Value.Length.ToString() : "null"));
                continue;
            }

            // Slots are reused across refreshes; a new one is added only when the list is too
            // short, one spacing to the right of the last slot.
            if (TraySlots.Count <= slot)
            {
                GameObject param = (GameObject)Instantiate(TraySlotPrefab);
                param.transform.SetParent(TraySlotsContainer, false);
                param.transform.localPosition = new Vector3(TRAY_SLOT_SPACING * TraySlots.Count, 0, 0);
                var traySlotComp = param.GetComponent<PackTraySlot>();
                TraySlots.Add(traySlotComp);
            }

            // Every pack uses the same Static Pack resource; only its texture changes with the
            // pack type.
            var packResource = string.Format("Prefabs/PackUI/{0}", "Static Pack");
            GameObject packObj = null;

            // A pack object already in the slot is reused and only reconfigured.
            if (null != TraySlots[slot].Pack)
            {
                packObj = TraySlots[slot].Pack.gameObject;
            }
            else
            {
                packObj = ObjMgr.Instance.InstantiateFromResources(packResource);
                packObj.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
            }

            if(null == packObj)
            {
                Debug.LogError("Could not find prefab for pack " + kvp.Value[0].PackType);
                continue;
            }

            // A non-null return is applied immediately; otherwise applying the texture is left to
            // the callback passed in with packObj.
            var texture = AssetBundles.Instance.GetPackTexture(kvp.Value[0].PackType, AssignPackTexture, packObj);
            if(texture != null)
            {
                AssignPackTexture(texture, packObj);
            }

            packObj.transform.SetParent(TraySlots[slot].transform, false);
            // The pack takes the slot's current layer, which matches whatever TraySlotsToLayer
            // last set.
            packObj.SetLayerRecursively(TraySlots[slot].gameObject.layer);
            DraggablePack draggablePack = packObj.GetOrAddComponent<DraggablePack>();
            // The slot index passed here is what OnPackOpenedCo later uses to find the slot again.
            draggablePack.Configure(Camera, TraySlots[slot].transform.position, kvp.Value, slot);
            // Remove-then-add keeps a single subscription per handler on reused packs.
            draggablePack.OnDragBeginCallback -= OnPackDragBegin;
            draggablePack.OnDragBeginCallback += OnPackDragBegin;
            draggablePack.OnDragCanceledCallback -= OnPackDragEnd;
            draggablePack.OnDragCanceledCallback += OnPackDragEnd;
            TraySlots[slot].Configure(draggablePack, kvp.Value.Length, kvp.Key);

            numCardsRemaining += TraySlots[slot].Quantity;
            slot++;
        }

        // Walking backward lets RemoveAt run without shifting entries not yet visited; with 4
        // slots and 2 valid stacks, indices 3 and then 2 are destroyed.
        for (var j = TraySlots.Count - 1; j >= slot; j--)
        {
            Destroy(TraySlots[j].gameObject);
            TraySlots.RemoveAt(j);
        }

        // The call to action shows when any pack remains; the no-packs text shows otherwise.
        TrayCallToAction.gameObject.SetActive(numCardsRemaining > 0);
        NoPacksText.gameObject.SetActive(numCardsRemaining < 1);

        UpdateScrollButtons();

        StopCoroutine(trayCo);
        LoadingSpinner.SetActive(false);
    }

    /// <summary>
    /// The object parameter matches the GetPackTexture callback signature, and anything that is not
    /// a GameObject is ignored.
    /// </summary>
    private void AssignPackTexture(Texture texture, object packObj)
    {
        if(packObj == null)
        {
            return;
        }

        var packGameObj = packObj as GameObject;
        if(packGameObj == null)
        {
            return;
        }

        var renderers = packGameObj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (var r in renderers)
        {
            // Each child MeshRenderer, inactive ones included, gets the texture on its own
            // material instance.
            r.material.SetTexture("_MainTex", texture);
        }
    }

    private void OnPackDragBegin()
    {
        // While a pack is opening the drag is ignored; otherwise the callout plays, the previous
        // cards are cleared, and Done and the prompt are hidden.
        if (!_allowPackDrop)
        {
            return;
        }
        StoreButton.enabled = false; //disable store button cond
        CalloutEffect.gameObject.SetActive(true);
        CalloutEffect.Play();

        ContentsAnimator.ClearOldCards();
        DoneButton.gameObject.SetActive(false);
        TrayCallToAction.gameObject.SetActive(false);
    }

    private void OnPackDragEnd()
    {
        if (!_allowPackDrop)
        {
            return;
        }
        // On a cancelled drag the callout stops, and the prompt comes back if any packs remain.
        CalloutEffect.gameObject.SetActive(false);
        StoreButton.enabled = true;

        UpdateTrayCallToAction();
    }

    private void OnPackBurstIntroAnimDone()
    {
        // Runs from an animation event and covers the tray with the tint while the pack bursts.
        StartCoroutine(ShowPackOpeningTint());
        CalloutEffect.gameObject.SetActive(false);
    }

    private void OnPackDropped()
    {
        // A drop made while a pack is opening is sent back by taking the item out of the zone.
        if (!_allowPackDrop)
        {
            DropZone.TakeDraggableItem();
            return;
        }

        var tuts = Registry.Find<ITutorialTracker>();
        tuts.MarkStepAsSeen("packs1");
        ContentsAnimator.ClearOldCards();
        DoneButton.gameObject.SetActive(false);
        // The dropped pack still counts in its slot here, so the prompt stays only if another pack
        // remains; a single slot at quantity 1 hides it.
        UpdateTrayCallToAction(true);
    }

    private void OnPackOpened(IDraggable item)
    {
        if (!_allowPackDrop)
        {
            return;
        }
        // Drops and navigation are locked before the coroutine starts; the item is cast to
        // DraggablePack for its Packs and slot index.
        _allowPackDrop = false;
        DropZone.enabled = false;
        StoreButton.enabled = false; //disable store button cond
        BackButton.enabled = false; //disable back button
        StartCoroutine(OnPackOpenedCo(item as DraggablePack));
    }

    private IEnumerator OnPackOpenedCo(DraggablePack pack)
    {
        _canExit = false;

        StartCoroutine(PlayOpeningSound());

        // The animation object is created and textured from the first pack's type before the
        // request is sent, so it plays while the request runs.
        GameObject go = (GameObject)Instantiate(PackOpenPrefab);
        var packTexture = AssetBundles.Instance.GetPackTexture(pack.Packs[0].PackType, AssignPackTexture, go);
        if (packTexture != null)
        {
            AssignPackTexture(packTexture, go);
        }
        go.transform.SetParent(PackOpenParent, false);
        go.transform.localPosition = Vector3.zero;
        Animator packOpeningAnimator = go.GetComponent<Animator>();

        // Animation events are routed to three handlers: callout and tint, card spawning, and
        // teardown.
        var handler = packOpeningAnimator.gameObject.GetOrAddComponent<PackOpeningAnimationEventHandler>();
        handler.DisableCalloutCallback = OnPackBurstIntroAnimDone;
        handler.SpawnPackContentsCallback = OnPackBurst;
        handler.AnimationEndCallback = OnAnimationEnd;
        packOpeningAnimator.gameObject.SetActive(true);
        packOpeningAnimator.enabled = true;

        TraySlots[pack.TrayIndex].PackOpened();

        // Only the first pack id in the stack is opened.
        var request = _inventoryService.OpenPack(pack.Packs.First().Id);
        yield return this.WaitFor(request);
        _inventoryService.RefreshCollections();

        // The exit permission is restored once the request returns, whether it failed or not.
        _canExit = Registry.Find<ITutorialTracker>().HasCompletedTutorial();

        if (request.HasError)
        {
            // On error the animation is hidden, the slot quantity is raised by one, the pack is
            // taken back, and every lock is lifted before the error popup.
            packOpeningAnimator.enabled = false;
            packOpeningAnimator.gameObject.SetActive(false);
            TraySlots[pack.TrayIndex].Quantity = TraySlots[pack.TrayIndex].Quantity + 1;
            DropZone.TakeDraggableItem();
            DropZone.enabled = true;
            StoreButton.enabled = true;
            BackButton.enabled = true;
            _allowPackDrop = true;
            var popup = new GenericPopupData { YesNo = false, TitleText = "ERROR", MessageText = "An error occurred. Please try again later." };
            PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popup);
            yield break;
        }

        if (request.HasResponse)
        {
            //remove the pack from its collection
            pack.Packs.RemoveAt(0);

            //populate the cards to be displayed
            ContentsAnimator.SetCards(request.Response.CardInstances);
            _numCardsToFlip = request.Response.CardInstances.Length;
            // Clearing the set starts a fresh tap count that OnCardTapped checks against the new
            // card total.
            _flippedCards.Clear();

            packOpeningAnimator.SetTrigger("TerminateAnimation");
        }

        // The lightning sound plays 0.4 seconds after the request returns, apart from the opening
        // sound's 0.2 second delay.
        StartCoroutine(PlayLightningStrike());
    }

    private IEnumerator PlayOpeningSound()
    {
        yield return new WaitForSeconds(0.2f);
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.TRANSITIONTOEXPLOSION);
    }

    private IEnumerator PlayLightningStrike()
    {
        yield return new WaitForSeconds(0.4f);
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.LIGHTNINGSTRIKE);
    }

    private void OnPackBurst()
    {
        ContentsAnimator.OpenPack();
    }

    private void OnAnimationEnd(GameObject animator)
    {
        // The animation passes its own GameObject, which is destroyed here; the pack is pulled
        // from the zone and the buttons come back, but drops stay locked until every card is
        // tapped.
        animator.SetActive(false);
        Destroy(animator);
        DropZone.TakeDraggableItem();
        StoreButton.enabled = true;
        BackButton.enabled = true;

        var tuts = Registry.Find<ITutorialTracker>();
        // Only the first time: packs2 is marked and the tap tutorial starts.
        if (!tuts.HasSeenStep("packs2", false))
        {
            tuts.MarkStepAsSeen("packs2");
            StartCoroutine(TapCardsFTUEPacks2());
        }
    }

    private void UpdateTrayCallToAction(bool ignoreOneLeft = false)
    {
        int numCardsRemaining = 0;
        foreach (var slot in TraySlots)
        {
            numCardsRemaining += slot.Quantity;
        }
        // With ignoreOneLeft, a single remaining pack counts as none: totals of 0 or 1 hide the
        // prompt and 2 shows it.
        TrayCallToAction.gameObject.SetActive(numCardsRemaining > (ignoreOneLeft ? 1 : 0));
    }

    private void OnCardTapped(ICardView card)
    {
        if (card == null)
        {
            return;
        }
        // The set ignores repeat taps on the same card, so with 5 cards the unlock comes on the
        // fifth distinct card.
        _flippedCards.Add(card.transform.gameObject.GetComponent<PackContentsItem>());

        if (_flippedCards.Count >= _numCardsToFlip)
        {
            DropZone.enabled = true;
            if (!_startingFTUEInPacks)
            {
                DoneButton.gameObject.SetActive(true);
            }
            _allowPackDrop = true;
        }
    }

    private void OnStorePressed()
    {
        StartCoroutine(OnStorePressedCo());
    }

    private IEnumerator OnStorePressedCo()
    {
        // Exit is blocked and the listed objects are hidden while the store dialog runs; a true
        // dialog result rebuilds the tray.
        _canExit = false;

        ContentsAnimator.ClearOldCards();
        DoneButton.gameObject.SetActive(false);
        DisableWhenDialogActive.ToList().ForEach(x => x.gameObject.SetActive(false));

        var tracker = DialogManager.Instance.Display<StoreDialogData, bool>(DialogManagerViews.STORE_DIALOG, null);
        yield return tracker.DialogCoroutine;

        DisableWhenDialogActive.ToList().ForEach(x => x.gameObject.SetActive(true));
        if(tracker.DialogOutput)
        {
            StartCoroutine(UpdateTrayCo());
        }
        _canExit = Registry.Find<ITutorialTracker>().HasCompletedTutorial();
    }

    //Our pack opening screen has deck selection / modify buttons set at the same layer as the packs. Instead of messing around
    //With import layers, switching layers IN the scene (in order to disable raycasts) is easier and less prone to human error
    private void TraySlotsToLayer(string layer)
    {
        foreach (var item in TraySlots)
        {
            item.gameObject.SetLayerRecursively(LayerMask.NameToLayer(layer));
        }
    }

    private IEnumerator ShowPackOpeningTint(bool instant = false)
    {
        // The slots move to the UI layer and the tint starts blocking raycasts before it fades in
        // over 0.25 seconds.
        TraySlotsToLayer("UI");

        PackOpeningTint.blocksRaycasts = true;

        if(instant)
        {
            PackOpeningTint.alpha = 1;
        }
        else
        {
            yield return PackOpeningTint.DOFade(1, 0.25f).WaitForCompletion();
        }
    }

    private IEnumerator HidePackOpeningTint(bool instant = false)
    {
        if (instant)
        {
            PackOpeningTint.alpha = 0;
        }
        else
        {
            // The tint fades out first; the Interactable layer and raycasts come back only
            // afterward, so packs can be dragged only once the tint is gone.
            yield return PackOpeningTint.DOFade(0, 0.25f).WaitForCompletion();
        }

        TraySlotsToLayer("Interactable");

        PackOpeningTint.blocksRaycasts = false;
    }

    private void DragPackFTUE()
    {
        // The pointer comes from the first PackOpeningTutorialReferences found in the scene.
        var packOpenRefs = FindObjectOfType<PackOpeningTutorialReferences>();
        packOpenRefs.ShowPackDragPointer();
    }

    private IEnumerator TapCardsFTUEPacks2()
    {
        TutorialViewData tvData = new TutorialViewData();

        tvData.Title = "TAP TO REVEAL";
        tvData.Message = "\nTap cards to flip them over.";
        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.ShowCloseButton = false;
        tvData.AllowClickThroughs = false;
        tvData.BackgroundAlpha = 0;
        tvData.YOffset = 7;
        tvData.TargetObjects = ContentsAnimator.CardGameObjects;

        var tracker = TutorialManager.ShowMessage(tvData);

        // Checks each physics step until at least five cards are open, then marks packs3 and
        // re-enables navigation.
        while (ContentsAnimator.NumberOfCardsOpened < 5)
        {
            yield return new WaitForFixedUpdate();
        }

        tracker.View.Close();

        var tuts = Registry.Find<ITutorialTracker>();
        tuts.MarkStepAsSeen("packs3");

        BackButton.enabled = true;
        StoreButton.enabled = true;

        tvData = new TutorialViewData();
        tvData.Title = "NICE CARDS!";
        tvData.Message = "Remember, <color=#0096FF>manage</color> your decks to add new Player and Action cards.";
        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.ShowCloseButton = true;
        tvData.AllowClickThroughs = false;
        tvData.BackgroundAlpha = 0.1f;
        tvData.YOffset = 7;
        tvData.TargetObjects = ContentsAnimator.CardGameObjects;
        tvData.AnnouncerDelay = 0.4f;

        tracker = TutorialManager.ShowMessage(tvData);
        // After the closable message is dismissed, looping sounds stop and MainMenu loads 0.1
        // seconds later.
        yield return tracker.DialogCoroutine;

        var audioManager = Registry.Find<AudioManager>();
        audioManager.KillAllLoopingSounds();
        yield return new WaitForSeconds(0.1f);

        SceneTransition.LoadScene("MainMenu");
    }

}
