/*
 * Drives the arena prototype's screens in order: disclaimer, a choice between the mixed and
 * ordered styles, that style's options, card picking by ArenaProtoChoiceController, then results.
 * Every screen change calls HideAll first, so only one screen shows at a time. The chosen style
 * and option are kept in fields that the picking stage's back button and the results title read
 * later. The static Instance, set in Start, lets the choice controller reach ShowResults when no
 * choices remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using TMPro;
using TC.CCGEngine.Loader;

public class ArenaPrototype : MonoBehaviour
{
    /// <summary>
    /// Serializable so styles and their options are filled in through the Inspector; MixedStyle and
    /// OrderedStyle are the two instances offered.
    /// </summary>
    [System.Serializable]
    public class Style
    {
        [System.Serializable]
        public class Option
        {
            public string Name;
            public string Description;
            /// <summary>
            /// Handed to ChoiceController.Show, which looks up the deck constructor registered
            /// under this key.
            /// </summary>
            public string RegistryPartition;
        }

        public string Name;
        public string Description;
        public List<Option> Options;
    }

    public Style MixedStyle;
    public Style OrderedStyle;

    public static ArenaPrototype Instance { get; protected set; }

    public GameObject DisclaimerView;
    public Button DisclaimerOk;
    
    public GameObject SytleChoiceScreen;
    public Button MixedTypeSelectButton;
    public TextMeshProUGUI MixedTitle;
    public TextMeshProUGUI MixedDescription;
    public Button OrderedTypeSelectButton;
    public TextMeshProUGUI OrderedTitle;
    public TextMeshProUGUI OrderedDescription;
    public Button StyleBackButton;

    public GameObject OptionsChoiceScreen;
    public TextMeshProUGUI StyleName;
    public Transform OptionsContainer;
    public ArenaProtoOptions OptionsPrefab;
    public Button OptionsBackButton;

    /// <summary>
    /// Set by the mixed or ordered button and by ShowConstruction; ShowResults reads both, so the
    /// results screen only works after a style and an option have been picked.
    /// </summary>
    protected Style _selectedStyle;
    protected Style.Option _selectedOption;

    public ArenaProtoChoiceController ChoiceController;
    public Button ConstructionBackButton;

    public GameObject ResultsScreen;
    public TextMeshProUGUI ResultsStyleName;
    public Transform PlayerDeckSlotContainer;
    public Transform ActionDeckSlotContainer;
    public Button ResultsBackButton;

    public void ShowDisclaimer()
    {
        HideAll();
        DisclaimerView.SetActive(true);
    }

    public void ShowStyleSelect()
    {
        MixedTitle.text = MixedStyle.Name;
        MixedDescription.text = MixedStyle.Description;

        OrderedTitle.text = OrderedStyle.Name;
        OrderedDescription.text = OrderedStyle.Description;

        HideAll();
        SytleChoiceScreen.SetActive(true);
    }

    /// <summary>
    /// Existing option entries are destroyed before one entry per option is created, and each entry
    /// calls ShowConstruction with its option when selected.
    /// </summary>
    public void ShowOptionsSelect(Style selectedStyle)
    {
        StyleName.text = selectedStyle.Name;
        foreach (Transform child in OptionsContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Style.Option option in selectedStyle.Options)
        {
            ArenaProtoOptions controller = GameObject.Instantiate(OptionsPrefab.gameObject).GetComponent<ArenaProtoOptions>();
            controller.gameObject.transform.SetParent(OptionsContainer);
            // SetParent keeps world position by default, so local scale and position are reset to
            // fit the entry to the container.
            controller.gameObject.transform.localScale = Vector3.one;
            controller.gameObject.transform.localPosition = Vector3.zero;
            controller.Configure(option, ShowConstruction);
        }

        HideAll();
        OptionsChoiceScreen.SetActive(true);
    }

    public void ShowConstruction(Style.Option option)
    {
        _selectedOption = option;
        // HideAll must come first: when the constructor is already ready, Show turns the picking
        // views on before returning, and a later HideAll would hide them again.
        HideAll();
        ChoiceController.Show(option.RegistryPartition);
    }

    public void ShowResults()
    {
        // E.g. a style named A with option B gives the title "A - B".
        ResultsStyleName.text = _selectedStyle.Name + " - " + _selectedOption.Name;

        // The deck lists are rebuilt the same way as during picking, from the decks the choice
        // controller filled.
        foreach (Transform child in PlayerDeckSlotContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in ActionDeckSlotContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (PlayerCard cardData in ChoiceController.PlayerDeck)
        {
            PlayerCardUIController cardController = CardFactory.Instance.CreatePlayerCard(cardData, CardViewType.DeckSlot, PlayerDeckSlotContainer);
            cardController.SetScale(Vector3.one);
            cardController.StretchHorizontally();
            cardController.ViewTransform.localEulerAngles = Vector3.zero;
            cardController.SetViewHeight(50);
            ((DeckSlotPlayerCardView)cardController.View).ScaleDiamondStatsToHeight();

            LayoutElement layoutElement = cardController.ViewTransform.GetComponent<LayoutElement>();
            layoutElement.minHeight = 50;
        }

        foreach(ActionCard cardData in ChoiceController.ActionDeck)
        {
            ActionCardUIController cardController = CardFactory.Instance.CreateActionCard(cardData, CardViewType.DeckSlot, ActionDeckSlotContainer);
            cardController.SetScale(Vector3.one);
            cardController.StretchHorizontally();
            cardController.ViewTransform.localEulerAngles = Vector3.zero;
            cardController.SetViewHeight(50);
            ((DeckSlotActionCardView)cardController.View).ScaleDiamondStatsToHeight();

            LayoutElement layoutElement = cardController.ViewTransform.GetComponent<LayoutElement>();
            layoutElement.minHeight = 50;
        }

        HideAll();
        ResultsScreen.SetActive(true);
    }

    /// <summary>
    /// Buttons are wired and the disclaimer shown before Instance is assigned; the coroutine then
    /// waits one frame and ends.
    /// </summary>
    protected IEnumerator Start()
    {
        ConfigureMainButtons();

        ShowDisclaimer();

        Instance = this;

        SceneTransition.WaitForScene = false;

        yield return null;
    }

    /// <summary>
    /// Clearing each button's runtime listeners first keeps repeated calls from stacking duplicate
    /// handlers.
    /// </summary>
    protected void ConfigureMainButtons()
    {
        StyleBackButton.onClick.RemoveAllListeners();
        OptionsBackButton.onClick.RemoveAllListeners();
        ConstructionBackButton.onClick.RemoveAllListeners();
        MixedTypeSelectButton.onClick.RemoveAllListeners();
        OrderedTypeSelectButton.onClick.RemoveAllListeners();
        ResultsBackButton.onClick.RemoveAllListeners();
        DisclaimerOk.onClick.RemoveAllListeners();

        StyleBackButton.onClick.AddListener(OnStyleBack);
        OptionsBackButton.onClick.AddListener(OnOptionsBack);
        ConstructionBackButton.onClick.AddListener(OnConstructionBack);
        MixedTypeSelectButton.onClick.AddListener(OnMixedSelected);
        OrderedTypeSelectButton.onClick.AddListener(OnOrderedSelected);
        ResultsBackButton.onClick.AddListener(OnResultsBack);
        DisclaimerOk.onClick.AddListener(OnDisclaimerOk);
    }

    protected void OnDisclaimerOk()
    {
        ShowStyleSelect();
    }

    protected void OnStyleBack()
    {
        // Back from the style screen leaves for the MainMenu scene; the other back buttons step to
        // the previous screen.
        SceneTransition.LoadScene("MainMenu", string.Empty, true, false);
    }

    protected void OnOptionsBack()
    {
        ShowStyleSelect();
    }

    protected void OnConstructionBack()
    {
        // Returns to the options of the same style; the decks are reset only when construction is
        // shown again.
        ShowOptionsSelect(_selectedStyle);
    }

    protected void OnMixedSelected()
    {
        _selectedStyle = MixedStyle;
        ShowOptionsSelect(_selectedStyle);
    }

    protected void OnOrderedSelected()
    {
        _selectedStyle = OrderedStyle;
        ShowOptionsSelect(_selectedStyle);
    }

    protected void OnResultsBack()
    {
        // The previous style and option stay set until new ones are chosen.
        ShowStyleSelect();
    }

    protected void HideAll()
    {
        DisclaimerView.SetActive(false);
        SytleChoiceScreen.SetActive(false);
        OptionsChoiceScreen.SetActive(false);
        ChoiceController.Hide();
        ResultsScreen.SetActive(false);
    }
}
