/*
 * Runs the main menu scene of a card game: it wires the menu buttons, slides three groups of them
 * (primary menu, versus submenu, solo submenu) in and out, and keeps the top and bottom bars
 * (currency, friends, inbox, packs, daily quests) in step with services it gets from the object
 * registry. Unity calls Awake, then OnEnable, then the Start coroutine. Awake injects the services
 * and hides every menu. OnEnable subscribes to service events. Start waits for the services,
 * applies StartingView, then runs the tutorial flow in CheckForActiveTutorialStep, which picks the
 * first unfinished tutorial step in a fixed order. Match launches, challenge handling and the
 * tutorial flows are coroutines that wait on dialogs, popups and service calls one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CoreExtensions;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using OBDALIA.Utils.SceneManager;
using TC.Data;
using TC.CCGEngine;
using TC.CCGEngine.Models;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.MELTANIAEngine;
using OBDALIA.MELTANIAEngine.Models;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.MELTANIAEngine.Runtime;
using TC.AppConfig;
using OBDALIA.Social;
using TMPro;

using DG.Tweening;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityEngine.UI;
using OBDALIA.Contests;

public partial class MainMenu : MonoBehaviour, IObjectRegistryClient {

	/// <summary>
	/// Read once in Start to open the league or season view on entry, then set back to DEFAULT
	/// there, so a value set before the scene loads applies to one entry only.
	/// </summary>
	public static MainMenu.ViewType StartingView; // initialize via code

	public GameObject TopBarUI;
	public GameObject BottomBarUI;

	/// <summary>
	/// Product id looked up in DataCache by ShowStarterBundleOffer; if no product has this id, the
	/// offer is skipped.
	/// </summary>
	private const string STARTER_BUNDLE_PRODUCT_ID = "baf45857-c496-4e9b-b5f2-24f97137bac1";

	private const float BUTTON_TWEEN_DURATION = 0.2f;
	private const float MENU_TWEEN_DURATION = 0.3f;
	private const float MENU_BUTTON_CLICK_DELAY = 0.4f;
	private const float UI_TWEEN_DURATION = 1.5f;
	/// <summary>
	/// Static, so it keeps its value when the scene reloads; -1 means nothing has been shown yet,
	/// which stops UpdateCurrencyCount from pulsing on the first value it sets.
	/// </summary>
	private static int s_previousCurrencyAmountShown = -1;

	/// <summary>
	/// Set by every ShowMenuItems call and cleared only by ResetButtonClickDelay, which only a show
	/// starts; while it is true, OnPlay, OnSolo and OnMenuBack do nothing, so taps during a slide
	/// are ignored.
	/// </summary>
	private bool _isMenuAnimating = false;

	public enum MatchType {
		RANKED = 0,
		AI = 1,
		CASUAL = 2
	};

	public GameObject PrimaryMenu;
	public Button VersusButton;
	public Button SoloButton;
	public Button ManageButton;
	public Button StoreButton;
	public Button MenuBackButton;
	public enum ViewType {
		DEFAULT,
		LEAGUE_CHALLENGE,
		SEASON
	}
	public GameObject VersusSubMenu;
	public Button RankedPVPButton;
	public Button CasualPVPButton;
	public Button ArenaButton;
	public GameObject SoloSubMenu;
	public Button PracticeButton;
	public Button LeagueButton;
	public Button SeasonButton;
	public Button FriendsButton;
	public Image FriendsIcon;
	public TextMeshProUGUI OnlineFriendCount;
	public Button InboxButton;
	public Image InboxIcon;
	public Button CurrencyButton;
	public TextMeshProUGUI CurrencyCount;
	public Button SettingsButton;
	public GameObject AchievementIcon;

	public Transform PacksContainer;
	public Button PacksButton;
	public TextMeshProUGUI PacksCount;
	public Image PacksIcon;
	public TextMeshProUGUI PacksText;

	public Button DailyQuestButton;
	public TextMeshProUGUI DailyQuestButtonText;
	public TextMeshProUGUI DailyQuestTimeLeftText;

	public Image BackgroundArt;
	public GameObject LoadingSpinner;

	/// <summary>
	/// DateTime.MaxValue keeps the time-based refresh in Update from firing until
	/// UpdateCurrentDailyChallenges first sets the next server midnight.
	/// </summary>
	private DateTime _challengeRefresh = DateTime.MaxValue;
	private ActionCardDeck _challengeActionDeck;
	private SettingsData _settings;
	/// <summary>
	/// Null until the tutorial is complete and the daily challenge service has been read; when set,
	/// it is sorted by TimeLeft, soonest first, so index 0 drives the time-left label.
	/// </summary>
	private List<DailyChallenge> _currentChallenges;

	/// <summary>
	/// Background tints passed to UpdateBgColor: white for the primary menu, a red tint for both
	/// submenus, a blue tint just before the deck manager scene loads.
	/// </summary>
	private static Color _primaryMenuBgTint = Color.white;
	private static Color _playSubmenuBgTint = new Color(169f/255f, 98f/255f, 98f/255f);
	private static Color _manageMenuBgTint = new Color(2f/255f, 77f/255f, 255f/255f);
	[ObjectRegistryDependency] protected IAccountService _accountService;
	[ObjectRegistryDependency] protected IAuthenticationService _authService;
	[ObjectRegistryDependency(false)] protected IPresenceService _presenceService;
	[ObjectRegistryDependency(false)] protected IServerMessageInbox _serverMessageInbox;
	[ObjectRegistryDependency(false)] protected IMatchService _matchService;
	[ObjectRegistryDependency] protected IDeckService _deckService;
	[ObjectRegistryDependency] protected IStoreService _storeService;
	[ObjectRegistryDependency] protected IInventoryService _inventoryService;
	[ObjectRegistryDependency] protected ITutorialTracker _tutorialTracker;
	[ObjectRegistryDependency] protected AudioManager _audio;
	[ObjectRegistryDependency(false)] protected IGoalService _goalService;
	[ObjectRegistryDependency(false)] protected IDailyChallengeService _dailyChallengeService;
	[ObjectRegistryDependency(false)] protected ILeagueChallengeService _leagueChallengeService;
	[ObjectRegistryDependency(false)] protected ISeasonsService _seasonsService;
	[ObjectRegistryDependency(false)] protected IAchievementService _achievementService;
	[ObjectRegistryDependency] protected ErrorHandler _errorHandler;

	/// <summary>
	/// Injection has to happen here because Unity runs OnEnable, which subscribes to the injected
	/// services, before Start. Hiding all three menus puts every menu button off screen, so the
	/// later ShowPrimaryMenu(true) slides them in.
	/// </summary>
	public void Awake() {
		this.InjectObjectRegistryDependencies();
		ShowPlaySubmenu(false);
		ShowSoloSubmenu(false);
		ShowPrimaryMenu(false);
	}

	/// <summary>
	/// Keeps SceneTransition.WaitForScene true while it sets up and clears it only after the menu,
	/// bars and music are configured.
	/// </summary>
	public IEnumerator Start() {
		SceneTransition.WaitForScene = true;
		
		// disabling phone timeout
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// A fresh SettingsData marked as out of game.
		_settings = new SettingsData();
		_settings.InGame = false;

		InitializeButtons();

		// Everything after this line may use the services, so the currency count, starting view
		// and account age checks wait for them.
		yield return this.StartAndWaitFor(this.WaitForServiceDependencies());

		AssetBundles.Instance.DownloadPackTextures();

		UpdateCurrencyCount(_accountService.Account.Currencies.Common);

		// OnSeason runs before StartingView is reset, so it sees SEASON and opens the season view
		// with ComingFromGame set to true.
		switch (StartingView) {
		case ViewType.LEAGUE_CHALLENGE:
			OnLeague();
			break;
		case ViewType.SEASON:
			OnSeason();
			break;
		}
		StartingView = ViewType.DEFAULT;

		// Account age picks the local notifications: one day or less schedules new-user dailies,
		// more than five days schedules recaptures plus the feature reminders; an age between one
		// and five days schedules nothing here.
		TimeSpan age = DateUtils.ServerTime - Account.Instance.CreatedAt;
		if (age.TotalDays <= 1) {
			LocalNotificationRegistry.ScheduleNewUserDailies();
		} else if (age.TotalDays > 5) {
			LocalNotificationRegistry.ScheduleRecaptures();
			StartCoroutine(ScheduleFeatureRecaptures());
		}

		// When the store reminder is due, the primary menu stays hidden here; the store reminder
		// branch of CheckForActiveTutorialStep shows it after its message closes.
		if (!_tutorialTracker.ShowStoreDialogReminder()) {
			ShowPrimaryMenu(true);
		}

		ConfigureTopBarUI();
		ConfigureBottomBarUI();
		CacheDiamondImages();

		UpdateSoundLoopsForScene();
		// Waits one frame after the setup above before clearing WaitForScene.
		yield return null;

		SceneTransition.WaitForScene = false;

		Analytics.TrackAppReady();

		// Runs after the scene is ready, so tutorial messages appear on a fully built menu.
		yield return StartCoroutine(CheckForActiveTutorialStep());
	}

	/// <summary>
	/// Polls every frame until the daily challenge, league challenge and seasons services all
	/// report ready, then schedules one notification from each.
	/// </summary>
	protected IEnumerator ScheduleFeatureRecaptures() {
		while (!_dailyChallengeService.IsReady || !_leagueChallengeService.IsReady || !_seasonsService.IsReady) { yield return null;}
		LocalNotificationRegistry.ScheduleDailyChallenge(_dailyChallengeService);
		LocalNotificationRegistry.ScheduleLeagueChallenge(_leagueChallengeService);
		LocalNotificationRegistry.ScheduleSeasonReminder(_seasonsService);
	}

	/// <summary>
	/// Requests the images for every Team in DataCache with the default ImageSize; it does not wait
	/// for the downloads.
	/// </summary>
	private void CacheDiamondImages() {
		Team[] teams = DataCache.Find<Team>().ToArray();
		foreach (Team team in teams) {
			AssetBundles.Instance.DownloadImagesForTeam(team.Abbreviation, default(ImageSize));
		}
	}

	/// <summary>
	/// Kills any earlier background tween by its id before starting a new 0.4 second one, so quick
	/// menu changes do not leave two tweens fighting over BackgroundArt.color.
	/// </summary>
	private void UpdateBgColor(Color bgColor) {
		DOTween.Kill("DOTween_update_bg_color", false);
		DOTween.To(()=> BackgroundArt.color, x => BackgroundArt.color = x, bgColor, 0.4f)
		       .SetId("DOTween_update_bg_color");

	}

	/************************************************************************
	 * UI
	 ***********************************************************************/

	private void InitializeButtons() {
		// Friends, inbox, packs and daily quest buttons start disabled and faded or invisible; the
		// Configure coroutines enable them once their services are ready and have data.
		FriendsButton.onClick.AddListener(OnFriends);
		FriendsButton.enabled = false;
		FriendsIcon.SetAlpha(0.5f);
		OnlineFriendCount.alpha = 0;

		InboxButton.onClick.AddListener(OnInbox);
		InboxButton.enabled = false;
		InboxIcon.SetAlpha(0.5f);

		CurrencyButton.onClick.AddListener(OnCurrency);

		SettingsButton.onClick.AddListener(OnSettings);

		//play subpanel
		VersusButton.onClick.AddListener(OnPlay);
		SoloButton.onClick.AddListener(OnSolo);
		ManageButton.onClick.AddListener(OnManage);
		StoreButton.onClick.AddListener(OnStore);

		MenuBackButton.onClick.AddListener(OnMenuBack);
		RankedPVPButton.onClick.AddListener(OnRankedPVP);
		CasualPVPButton.onClick.AddListener(OnCasualPVP);
		ArenaButton.onClick.AddListener(OnArena);
		PracticeButton.onClick.AddListener(OnPractice);
		LeagueButton.onClick.AddListener(OnLeague);
		SeasonButton.onClick.AddListener(OnSeason);

		PacksButton.onClick.AddListener(OnPacks);
		PacksButton.enabled = false;
		PacksCount.alpha = 0;
		PacksIcon.SetAlpha(0.5f);
		PacksText.alpha = 0;

		DailyQuestButton.onClick.AddListener(OnQuest);
		DailyQuestButton.enabled = false;
		DailyQuestButton.image.SetAlpha(0);
		DailyQuestButtonText.alpha = 0;
		DailyQuestTimeLeftText.alpha = 0;
	}

	/// <summary>
	/// True while a submenu is open; Update uses it to decide whether Escape backs out to the
	/// primary menu or quits the app.
	/// </summary>
	private bool _menuExpanded;

	/// <summary>
	/// Showing the primary menu first hides both submenus, moves the back button off screen at
	/// once, resets the tint and clears _menuExpanded; hiding it only moves its four buttons off
	/// screen.
	/// </summary>
	private void ShowPrimaryMenu(bool value) {

		if (value) {
			ShowPlaySubmenu(false);
			ShowSoloSubmenu(false);
			HideButtonOffScreen(MenuBackButton);

			UpdateBgColor(_primaryMenuBgTint);
			_menuExpanded = false;
		}

		List<Button> buttons = new List<Button>();
		buttons.Add(VersusButton);
		buttons.Add(SoloButton);
		buttons.Add(ManageButton);
		buttons.Add(StoreButton);

		ShowMenuItems(buttons, value);
	}

	/// <summary>
	/// Showing this submenu hides the primary menu, tints the background and marks the menu
	/// expanded; hiding it leaves _menuExpanded as it is, which ShowPrimaryMenu(true) resets.
	/// </summary>
	private void ShowPlaySubmenu(bool value) {
		if (value) {
			ShowPrimaryMenu(false);
			UpdateBgColor(_playSubmenuBgTint);
		}

		if (value) {
			_menuExpanded = true;
		}
		
		List<Button> buttons = new List<Button>();
		buttons.Add(MenuBackButton);
		buttons.Add(RankedPVPButton);
		buttons.Add(CasualPVPButton);
		buttons.Add(ArenaButton);

		ShowMenuItems(buttons, value);
	}

	/// <summary>
	/// Same pattern as ShowPlaySubmenu, for the practice, league and season buttons with the shared
	/// back button.
	/// </summary>
	private void ShowSoloSubmenu(bool value) {
		if (value) {
			ShowPrimaryMenu(false);
			UpdateBgColor(_playSubmenuBgTint);
		}

		if (value) {
			_menuExpanded = true;
		}

		List<Button> buttons = new List<Button>();
		buttons.Add(MenuBackButton);
		buttons.Add(PracticeButton);
		buttons.Add(LeagueButton);
		buttons.Add(SeasonButton);

		ShowMenuItems(buttons, value);
	}

	/// <summary>
	/// Showing staggers the slide-ins so the last button's tween ends inside MENU_TWEEN_DURATION;
	/// hiding moves every button off screen at once with no tween.
	/// </summary>
	private void ShowMenuItems(List<Button> buttons, bool value = true) {
		_isMenuAnimating = true;
		int delayCount = 0;
		// With four buttons: (0.3 - 0.2) / 4 = 0.025 s, so the buttons start at 0, 0.025, 0.05 and
		// 0.075 s and the last one finishes at 0.275 s.
		float delayTime = (MENU_TWEEN_DURATION - BUTTON_TWEEN_DURATION) / (float)buttons.Count;
		foreach (Button button in buttons) {
			if (value) {
				StartCoroutine(SlideButtonInFromRight(button, (delayTime * delayCount)));
				// Each shown button restarts the reset coroutine, so _isMenuAnimating clears
				// MENU_BUTTON_CLICK_DELAY seconds after the last restart; stopping by name works
				// because it is also started by name.
				StopCoroutine("ResetButtonClickDelay");
				StartCoroutine("ResetButtonClickDelay");
			} else {
				HideButtonOffScreen(button);
			}
			delayCount++;
		}
	}

	/// <summary>
	/// The only place _isMenuAnimating is set back to false.
	/// </summary>
	private IEnumerator ResetButtonClickDelay() {
		yield return new WaitForSeconds(MENU_BUTTON_CLICK_DELAY);
		_isMenuAnimating = false;
	}

	/// <summary>
	/// Tweens only the x of the local position to 0 over BUTTON_TWEEN_DURATION; y and z keep their
	/// current values.
	/// </summary>
	private IEnumerator SlideButtonInFromRight(Button btn, float delay) {
		if (delay > 0) yield return new WaitForSeconds(delay);

		Vector3 pos = btn.transform.localPosition;
		pos.x = 0.0f;

		DOTween.To(()=>btn.transform.localPosition,
		                 x=>btn.transform.localPosition=x,
						 pos, BUTTON_TWEEN_DURATION);

	}

	private void HideButtonOffScreen(Button btn) {
		Vector3 pos = btn.transform.localPosition;
		RectTransform buttonTform = btn.transform as RectTransform;
		// Puts the button one width plus 50 units right of x = 0; a 300-unit-wide button goes to x
		// = 350. It needs the button's transform to be a RectTransform.
		pos.x = (buttonTform.rect.width + 50.0f);
		btn.transform.localPosition = pos;
	}

	/************************************************************************
	 * UI input
	 ***********************************************************************/

	public void OnFriends() {
		StartCoroutine(ShowSocialView());
	}

	public void OnInbox() {
		StartCoroutine(ShowSocialView());
	}

	//Shows the UI to allow the user to purchase more currency
	protected void OnCurrency() {
		PopupManager.Instance.Display<bool, bool>(PopupManagerViews.CURRENCY_PURCHASE_VIEW, true);
	}

	public void OnSettings() {
		DialogManager.Instance.Display<bool, bool>(DialogManagerViews.OPTIONS_VIEW, true);
	}

	/// <summary>
	/// Ignored while a menu slide is still within its click delay.
	/// </summary>
	public void OnPlay() {
		if (_isMenuAnimating) return;
		ShowPlaySubmenu(true);
	}

	public void OnSolo() {
		if (_isMenuAnimating) return;
		ShowSoloSubmenu(true);
	}

	public void OnManage() {
		StartCoroutine(OnManageCo());
	}

	/// <summary>
	/// Switches to the blue tint and waits 0.1 s before the deck manager scene load starts.
	/// </summary>
	private IEnumerator OnManageCo() {
		UpdateBgColor(_manageMenuBgTint);
		yield return new WaitForSeconds(0.1f);
		// Transition to Deckbuilding Scene
		SceneTransition.LoadSceneWithText("DeckManager", "LOADING CARDS");
	}

	// Buy items (deck packs)
	public void OnStore() {
		StartCoroutine(GoToStore());
	}

	/// <summary>
	/// Waits for the store dialog to finish, then waits for the inventory pack refresh so the pack
	/// data is current when the menu is back.
	/// </summary>
	private IEnumerator GoToStore() {
		ViewTracker<StoreDialogData, bool> tracker
			= DialogManager.Instance.Display<StoreDialogData, bool>(DialogManagerViews.STORE_DIALOG, null);
		yield return tracker.DialogCoroutine;
		yield return this.WaitFor(_inventoryService.RefreshPacks());
	}

	public void OnMenuBack() {
		if (_isMenuAnimating) return;
		ShowPrimaryMenu(true);
	}

	// Start ranked pvp match
	public void OnRankedPVP() {
		StartCoroutine(OnPlayGame(MatchType.RANKED));
	}

	// Start unranked pvp match
	public void OnCasualPVP() {
		StartCoroutine(OnPlayGame(MatchType.CASUAL));
	}

	public void OnArena() {
		SceneTransition.LoadScene("Arena");
	}

	/// <summary>
	/// Checks the roster and playbook rules, picks an action deck, then starts matchmaking for
	/// RANKED or CASUAL, or runs the opponent and difficulty pickers for AI. Each cancel or failure
	/// path returns the background to the primary tint or shows the primary menu again.
	/// </summary>
	public IEnumerator OnPlayGame(MatchType matchType) {
		if (!PassesPlayRequirements()) {
			ShowPrimaryMenu(true);
			yield break;
		}

		var actionDecks = _deckService.GetActionCardDecks();
		ActionCardDeck actionDeck = null;

		var decks = new List<ActionCardDeck>();
		// Here a playbook counts as complete only with exactly 12 cards.
		foreach(var deck in actionDecks)
		{
			if (deck.Items.Count == 12)
				decks.Add(deck);
		}

		// When at least one playbook is complete and there is more than one playbook, the player
		// picks from all playbooks, complete or not. With exactly one playbook that is complete,
		// it is used without a prompt.
		if(decks.Count > 0 && actionDecks.Length > 1)
		{
			var playbookSelectData = new PlaybookSelectDialogData();
			playbookSelectData.ActionCardDecks = actionDecks.ToList();

			ViewTracker<PlaybookSelectDialogData, ActionCardDeck> tracker = PopupManager.Instance.Display<PlaybookSelectDialogData, ActionCardDeck>(PopupManagerViews.PLAYBOOK_SELECT_DIALOG, playbookSelectData);
			yield return tracker.DialogCoroutine;
			
			// A null output means the picker was closed or had no usable deck; the game is not
			// started.
			if (tracker.DialogOutput != null) {
				actionDeck = tracker.DialogOutput;
			} else {
				// There was an issue with the playbook data, or it was exited
				UpdateBgColor(_primaryMenuBgTint);
				yield break;
			}
					
		}
		else if(decks.Count == 1)
		{
			actionDeck = decks[0];
		}

		// Reached when no playbook was chosen, for example when no playbook has exactly 12 cards.
		if (actionDeck == null) {
			// There was an issue with the playbook data, or it was exited
			GenericPopupReferences.ShowIncompletePlaybook();
			UpdateBgColor(_primaryMenuBgTint);
			yield break;
		}

		// CASUAL is sent to the server as a SCRIMMAGE game.
		if (matchType == MatchType.RANKED) {
			FindOppPopupData data = new FindOppPopupData(OBDALIA.Renrevel.Multiplayer.GameType.RANKED);
			data.ActionDeck = actionDeck;
			DialogManager.Instance.Display<FindOppPopupData, bool>(DialogManagerViews.FINDING_OPPONENT_VIEW, data);
		} else if (matchType == MatchType.CASUAL) {
			FindOppPopupData data = new FindOppPopupData(OBDALIA.Renrevel.Multiplayer.GameType.SCRIMMAGE);
			data.ActionDeck = actionDeck;
			DialogManager.Instance.Display<FindOppPopupData, bool>(DialogManagerViews.FINDING_OPPONENT_VIEW, data);
		} else if (matchType == MatchType.AI) {
			var viewData = new TeamSelectDialog.ViewData();
			viewData.CallToActionText = "TAP AN OPPONENT";
			viewData.TitleBarText = "SELECT OPPONENT";
			viewData.SelectedTitleIntro = "PLAY THE";

			var teamSelectTracker = DialogManager.Instance.Display<TeamSelectDialog.ViewData, Team>(DialogManagerViews.TEAM_SELECT_DIALOG, viewData);
			yield return teamSelectTracker.DialogCoroutine;

			if (teamSelectTracker.DialogOutput == null) {
				UpdateBgColor(_primaryMenuBgTint);
				yield break;
			}
			
			// The difficulty popup's integer output is used as AiDifficulty; a negative value is
			// treated as a cancel and only restores the tint.
			var difficulty = PopupManager.Instance.Display<bool,int>(PopupManagerViews.AI_DIFFICULTY_VIEW, true);
			yield return difficulty.DialogCoroutine;

			if (difficulty.DialogOutput >= 0) {
				var directives = new GameEngineDirectives();
				directives.AiDifficulty = difficulty.DialogOutput;
				PracticeGame.Launch(actionDeck.Id, teamSelectTracker.DialogOutput.Abbreviation, directives);
			} else {
				UpdateBgColor(_primaryMenuBgTint);
			}
		}
	}

	/// <summary>
	/// Three gates in order: the tutorial is complete; the first roster has at least 10 cards (a
	/// 7-card roster shows "incomplete roster" with 3 missing); at least one playbook has 12 or
	/// more cards. Each failing gate shows its own popup except the first.
	/// </summary>
	private bool PassesPlayRequirements() {
		if (!_tutorialTracker.HasCompletedTutorial()) {
			return false;
		}

		bool passesActionDeckRequirements = false;
		var playerDecks = _deckService.GetPlayerCardDecks();
		// Only the first player deck is checked, and the playbook check runs only when that deck's
		// Items is not null; a null Items list ends in the incomplete playbook popup.
		var playerDeck = playerDecks[0];
		if (playerDeck.Items != null) {
			int deckCount = playerDeck.Items.Count;
			int minCardCount = 10;
			if (playerDeck.Items.Count < minCardCount) {
				int diff = minCardCount - deckCount;
				GenericPopupReferences.ShowIncompleteRoster(diff);
				return false;
			}

			// check action cards
			var actionDecks = _deckService.GetActionCardDecks();
			foreach (var actionDeck in actionDecks) {
				if (actionDeck.Items.Count >= 12) {
					passesActionDeckRequirements = true;
					break;
				}
			}
		}

		if (!passesActionDeckRequirements) {
			GenericPopupReferences.ShowIncompletePlaybook();
			return false;
		}

		return true;
	}

	public void OnPractice() {
		StartCoroutine(OnPlayGame(MatchType.AI));
	}

	public void OnLeague() {
		DialogManager.Instance.Display<LeagueChallengeView.Input, bool>(DialogManagerViews.LEAGUE_CHALLENGE_VIEW, new LeagueChallengeView.Input());
	}

	public void OnSeason() {
		if (_seasonsService.IsReady) {
			// When the seasons service is not ready the tap does nothing. With an active season it
			// opens the season view, otherwise the season purchase view.
			if (_seasonsService.ActiveSeason != null) DialogManager.Instance.Display<SeasonView.Input, bool>(DialogManagerViews.SEASON_VIEW, new SeasonView.Input() {ComingFromGame = StartingView == ViewType.SEASON});
			else DialogManager.Instance.Display<bool, bool>(DialogManagerViews.SEASON_PURCHASE_VIEW, true);
		}
	}

	public void OnAchievements() {
		StartCoroutine(OnAchievementsCo());
	}

	/// <summary>
	/// Opens the Google Play achievements UI directly when the account already has that provider;
	/// otherwise it first authenticates the provider and opens the UI only on SUCCESS.
	/// </summary>
	private IEnumerator OnAchievementsCo() {
		if (Account.Instance.HasProvider(ProviderType.GOOGLEPLAY)) {
			GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
		} else {
			var authCall = _authService.AuthenticateNewProvider(ProviderType.GOOGLEPLAY);
			yield return this.WaitFor(authCall);
			if (authCall.Value == AuthenticationStatus.SUCCESS) GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
		}
	}


	//Called when the user wants to see all of the available daily quest info
	public void OnQuest() {
		// Disabled until the quest dialog closes, which stops a second tap from starting a second
		// coroutine.
		DailyQuestButton.enabled = false;
		StartCoroutine(OnQuestCoroutine());
	}

	/// <summary>
	/// Pending daily challenge rewards are processed fully before the dialog opens.
	/// </summary>
	protected IEnumerator OnQuestCoroutine() {
		yield return this.StartAndWaitFor(CheckPendingDailyChallengeRewards());
		var dialog = DialogManager.Instance.Display<bool, bool>(DialogManagerViews.DAILY_CHALLENGE_DIALOG, false);
		yield return dialog.DialogCoroutine;
		DailyQuestButton.enabled = true;
	}

	public void OnPacks() {
		SceneTransition.LoadScene("PackOpening");
	}

	/// <summary>
	/// Each frame: refresh the daily challenges when needed, update the quest time-left label, and
	/// handle the Escape (Android back) key.
	/// </summary>
	public void Update() {
		// Refresh at the next server midnight, or as soon as the services are ready after the
		// tutorial is done while no challenges are loaded. If the tutorial is not complete this
		// stays false, so it does not reload every frame.
		if (DateUtils.ServerTime >= _challengeRefresh ||
		    (_dailyChallengeService.IsReady && _currentChallenges == null && _tutorialTracker.IsReady && _tutorialTracker.HasCompletedTutorial())) {
			UpdateCurrentDailyChallenges();
			UpdateQuestUI(_currentChallenges);
		}

		// "Complete" when no challenge is active; otherwise the time left of the challenge that
		// expires soonest, which is index 0 after the sort.
		if (_currentChallenges != null && _currentChallenges.Count > 0) {
			bool hasActive = _currentChallenges.Find(x => x.IsActive) != null;
			if (!hasActive) {
				DailyQuestTimeLeftText.text = "Complete";
			} else {
				DailyQuestTimeLeftText.text = _currentChallenges[0].TimeLeftString;
			}
		}

		// Escape acts only when no dialog or popup is open: on the primary menu it quits the app,
		// in a submenu it goes back through OnMenuBack and so honors the click delay.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if (DialogManager.Instance.CurrentView == null && PopupManager.Instance.CurrentView == null)
			{
				if(!_menuExpanded)
				{
					Application.Quit();
				}
				else
				{
					OnMenuBack();
				}
			}
		}	
	}

	/************************************************************************
	 * Notifications
	 ***********************************************************************/

	protected void OnMessageReceived(ServerMessage[] messages) {
		// Counts only messages that are not hidden, so hidden messages never light up the inbox.
		UpdateInboxUI(_serverMessageInbox.FindActiveMessages(x => !x.Hidden).Length > 0);
	}

	protected void OnMessageAccepted(ServerMessage message) {
		UpdateInboxUI(_serverMessageInbox.FindActiveMessages(x => !x.Hidden).Length > 0);
	}

	protected void OnFriendStatusUpdated(Peer friend, PresenceStatus status) {
		UpdateFriendsUI();
	}

	protected void OnChallenge(Challenge challenge) {
		StartCoroutine(OnChallengeCo(challenge));
	}

	/// <summary>
	/// The deck picker writes its choice to the shared _challengeActionDeck field, which is read
	/// right after it finishes; a null means the player cancelled or had no usable playbook, and no
	/// match is shown.
	/// </summary>
	protected IEnumerator OnChallengeCo(Challenge challenge) {
		yield return SetChallengeActionDeck();
		if (_challengeActionDeck == null) yield break;
		var data = new FindOppPopupData(challenge);
		data.ActionDeck = _challengeActionDeck;
		DialogManager.Instance.Display<FindOppPopupData, bool>(DialogManagerViews.FINDING_OPPONENT_VIEW, data);
	}

	protected void OnChallenging(string opponentId) {
		StartCoroutine(OnChallengingCo(opponentId));
	}

	protected IEnumerator OnChallengingCo(string opponentId) {
		yield return SetChallengeActionDeck();
		if (_challengeActionDeck == null) yield break;
		var data = new FindOppPopupData(opponentId);
		data.ActionDeck = _challengeActionDeck;
		DialogManager.Instance.Display<FindOppPopupData, bool>(DialogManagerViews.FINDING_OPPONENT_VIEW, data);
	}

	/// <summary>
	/// Same deck rules as OnPlayGame (complete means exactly 12 cards; a picker shown only when
	/// there is more than one playbook), but the result goes into _challengeActionDeck and a
	/// cancelled picker shows no popup.
	/// </summary>
	private IEnumerator SetChallengeActionDeck() {
		var actionDecks = _deckService.GetActionCardDecks();
		// Cleared first so a deck left from an earlier challenge is never reused.
		_challengeActionDeck = null;

		var decks = new List<ActionCardDeck>();
		foreach(var deck in actionDecks)
		{
			if (deck.Items.Count == 12)
				decks.Add(deck);
		}

		if(decks.Count > 0 && actionDecks.Length > 1)
		{
			var playbookSelectData = new PlaybookSelectDialogData();
			playbookSelectData.ActionCardDecks = actionDecks.ToList();

			ViewTracker<PlaybookSelectDialogData, ActionCardDeck> tracker = PopupManager.Instance.Display<PlaybookSelectDialogData, ActionCardDeck>(PopupManagerViews.PLAYBOOK_SELECT_DIALOG, playbookSelectData);
			yield return tracker.DialogCoroutine;
			
			if (tracker.DialogOutput != null) {
				_challengeActionDeck = tracker.DialogOutput;
			} else {
				yield break;
			}
					
		}
		else if(decks.Count == 1)
		{
			_challengeActionDeck = decks[0];
		}

		// Reached when no playbook was chosen; the incomplete playbook popup is shown and the
		// field stays null.
		if (_challengeActionDeck == null) {
			// There was an issue with the playbook data, or it was exited
			GenericPopupReferences.ShowIncompletePlaybook();
			yield break;
		}
	}

	/************************************************************************
	 * Global Notifications
	 ***********************************************************************/

	protected void OnAccountUpdated(Account account) {
		if (account != null) UpdateCurrencyCount(account.Currencies.Common);
	}

	/// <summary>
	/// The label always shows the new amount; the pulse runs only when an earlier amount was
	/// recorded and the new one is larger.
	/// </summary>
	protected void UpdateCurrencyCount(int amount) {
		// Show bounce/pulse on increase -- only execute on user action (not during start up)
		CurrencyCount.text = amount.ToString();
		// With 100 shown and 150 arriving, the label jumps to 1.2x scale and white, then scales
		// back to 1 in 0.15 s and fades back to its old color in 0.25 s. On the first call, with
		// -1 stored, there is no pulse.
		if (s_previousCurrencyAmountShown >= 0 && amount > s_previousCurrencyAmountShown) {
			CurrencyCount.gameObject.transform.localScale = Vector3.one * 1.2f;
			Color tempColor = CurrencyCount.color;
			CurrencyCount.color = new Color (1, 1, 1, 1);
			CurrencyCount.gameObject.transform.DOScale(Vector3.one, .15f);
			DOTween.To(() => CurrencyCount.color, x => CurrencyCount.color = x, tempColor, .25f);
		}

		// Stored in the static field, so a later return to the menu with a higher balance still
		// pulses.
		s_previousCurrencyAmountShown = amount;
	}

	/************************************************************************
	 * Social
	 ***********************************************************************/

	protected IEnumerator ShowSocialView() {
		// Opens the social view and, when it returns a provider other than NONE, authenticates
		// that provider behind a wait popup. The inbox is refreshed before the view is closed.
		DOTween.Kill("DOTween_inbox_bounce", false);
		var socialViewData = new SocialViewData();
		socialViewData.OnChallengeCallback = OnChallenging;
		var waitForTransition = DialogManager.Instance.Display<SocialViewData, ProviderType>(DialogManagerViews.SOCIAL_VIEW, socialViewData);
		yield return waitForTransition.DialogCoroutine;
		// NONE means the social view closed without asking to link a provider.
		if (waitForTransition.DialogOutput != ProviderType.NONE) {
			// The wait popup is handed the same auth operation that is waited on below.
			var auth = _authService.AuthenticateNewProvider(waitForTransition.DialogOutput);
			var waitPopupData = new WaitMessagePopup.InputData("Authenticating", "Authenticating with social network.", auth);
			PopupManager.Instance.Display<WaitMessagePopup.InputData, bool>(PopupManagerViews.WAIT_MESSAGE_POPUP, waitPopupData);

			yield return this.WaitFor(auth);
			// An account conflict restarts the app through the error handler and returns at once,
			// before the inbox refresh and the view close.
			if (auth.Value == AuthenticationStatus.CONFLICT_SWITCH) {
				_errorHandler.Restart("Account Switch", "Restarting with your other account.");
				yield break;
			}

			// Keeps the alert for any other issues
			if (auth.Value != AuthenticationStatus.SUCCESS) {
				var popupData = new GenericPopupData();
				popupData.TitleText = "AUTHENTICATION ERROR";
				popupData.MessageText = "Unable to authenticate with social network.";
				var popupTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
				yield return popupTracker.DialogCoroutine;
			}
		}
		// Refresh the inbox before closing the view so the inbox state is current when the menu
		// shows again.
		yield return this.WaitFor(_serverMessageInbox.Refresh());
		waitForTransition.View.Close();
	}

	/// <summary>
	/// Every handler added here is removed in OnDisable, so the scene never stays subscribed to the
	/// services after it is disabled. Keep the two lists matched when adding events.
	/// </summary>
	public void OnEnable() {
		_matchService.ChallengeReceived += OnChallenge;
		_presenceService.FriendStatusUpdated += OnFriendStatusUpdated;
		_accountService.AccountUpdated += OnAccountUpdated;
		_serverMessageInbox.NewMessagesReceived += OnMessageReceived;
		_serverMessageInbox.AcceptedMessageProcessed += OnMessageAccepted;
		_dailyChallengeService.DailyChallengeAwarded += OnDailyChallengeCompleted;
		_inventoryService.PacksUpdated += OnPacksUpdated;
		_achievementService.AchievementCompleted += OnAchievementCompleted;
	}

	public void OnDisable() {
		_matchService.ChallengeReceived -= OnChallenge;
		_presenceService.FriendStatusUpdated -= OnFriendStatusUpdated;
		_accountService.AccountUpdated -= OnAccountUpdated;
		_serverMessageInbox.NewMessagesReceived -= OnMessageReceived;
		_serverMessageInbox.AcceptedMessageProcessed -= OnMessageAccepted;
		_dailyChallengeService.DailyChallengeAwarded -= OnDailyChallengeCompleted;
		_inventoryService.PacksUpdated -= OnPacksUpdated;
		_achievementService.AchievementCompleted -= OnAchievementCompleted;
	}
	
	protected void OnDailyChallengeCompleted(DailyChallenge q) {
	}

	protected void OnAchievementCompleted(Achievement a) {
	}

	/************************************************************************
	 * Packs
	 ***********************************************************************/

	protected void OnPacksUpdated(string cardSeriesId, int packCount) {
		UpdatePacksUI();
	}

	/************************************************************************
	 * UI updates
	 ***********************************************************************/

	protected void ConfigureTopBarUI() {
		StartCoroutine(ConfigureSocialUI());
		StartCoroutine(ConfigureAchievementsUI());
	}

	/// <summary>
	/// Waits for the inbox and achievement services, then accepts each achievement reward message
	/// one by one and shows a reward view for each accepted message whose goal id matches an
	/// achievement.
	/// </summary>
	protected IEnumerator ConfigureAchievementsUI() {
		while (!_serverMessageInbox.IsReady || !_achievementService.IsReady) { yield return null; }

		// Are there any unread achievement unlocks?
		ServerMessage[] messages = _serverMessageInbox.FindActiveMessages(x => x.Type == "reward:achievement");
		// Accepting is awaited before the next message, so reward views open in message order.
		foreach (ServerMessage message in messages) {
			var accept = _serverMessageInbox.AcceptMessage(message);
			yield return this.WaitFor(accept);
			if (accept.Value && message.Data != null) {
				var goalId = message.Data.GoalId;
				if (!String.IsNullOrEmpty(goalId)) {
					var achievement = _achievementService.GetAchievementByGoalId(goalId);
					if (achievement != null) DialogManager.Instance.Display<Achievement, bool>(DialogManagerViews.ACHIEVEMENT_REWARD_VIEW, achievement);
				}
			}
		}
	}
	
	/// <summary>
	/// Waits until the inbox, presence, achievement, league challenge and seasons services are all
	/// ready before turning on the inbox and friends UI.
	/// </summary>
	protected IEnumerator ConfigureSocialUI() {
		while (!_serverMessageInbox.IsReady || !_presenceService.IsReady || !_achievementService.IsReady	|| !_leagueChallengeService.IsReady	|| !_seasonsService.IsReady) { yield return null; }
		EnableInboxUI();
		EnableFriendsUI();
	}

	protected void EnableInboxUI() {
		UpdateInboxUI(_serverMessageInbox.FindActiveMessages(x => !x.Hidden).Length > 0);
	}

	/// <summary>
	/// Acts only when the state changes, using InboxButton.enabled as the current state. With
	/// messages the icon fades to full and pulses between 1 and 1.15x scale without end; without
	/// messages it stops the pulse and fades to half.
	/// </summary>
	protected void UpdateInboxUI(bool hasMessages) {
		if (hasMessages) {
			// Running tweens are killed first so a fade or pulse from the last change cannot
			// conflict with the new one.
			if (!InboxButton.enabled) {
				InboxButton.image.DOKill();
				InboxButton.transform.DOKill();

				InboxButton.enabled = true;
				InboxButton.image.DOFade(1, UI_TWEEN_DURATION);
				InboxButton.transform.DOScale(1.15f, 1.0f).SetLoops(-1, LoopType.Yoyo);
			}
		} else {
			if (InboxButton.enabled) {
				InboxButton.image.DOKill();
				InboxButton.transform.DOKill();

				InboxButton.enabled = false;
				InboxButton.image.DOFade(0.5f, UI_TWEEN_DURATION);
			}
		}
	}

	protected void EnableFriendsUI() {
		FriendsButton.enabled = true;
		FriendsIcon.DOFade(1, UI_TWEEN_DURATION);
		UpdateFriendsUI();
		DOTween.ToAlpha(()=> OnlineFriendCount.color, x => OnlineFriendCount.color = x, 1.0f, UI_TWEEN_DURATION);
	}

	/// <summary>
	/// Totals the lengths of every array in OnlineFriends.Values.
	/// </summary>
	protected void UpdateFriendsUI() {
		var count = 0;
		foreach (var friends in _presenceService.OnlineFriends.Values) {
			count += friends.Length;
		}
		// "D2" pads to at least two digits: 3 shows as "03", 120 as "120".
		OnlineFriendCount.text = count.ToString("D2");
	}

	protected void ConfigureBottomBarUI() {
		StartCoroutine(ConfigurePacksUI());
		StartCoroutine(ConfigureQuestUI());
	}

	protected IEnumerator ConfigurePacksUI() {
		while (!_inventoryService.IsReady) { yield return null; }
		UpdatePacksUI();
	}

	/// <summary>
	/// Counts packs across all card series and enables or disables the packs button only when the
	/// state changes, with the same kill-then-tween pattern as the inbox.
	/// </summary>
	protected void UpdatePacksUI() {
		var cardPacksCount = 0;

		foreach (var seriesPacks in _inventoryService.CardPacks)
			cardPacksCount += seriesPacks.Value.Length;

		// Two packs in one series and one in another give "03".
		PacksCount.text = cardPacksCount.ToString("D2");

		if (cardPacksCount > 0) {
			if (!PacksButton.enabled) {
				// Kills tweens on each target first; the alpha tweens below get SetTarget so these
				// DOKill calls can find them, since a tween made with DOTween.To has no target of
				// its own.
				PacksButton.DOKill();
				PacksIcon.DOKill();
				PacksCount.DOKill();
				PacksText.DOKill();
				PacksContainer.DOKill();
				
				PacksButton.enabled = true;
				PacksIcon.DOFade(1, UI_TWEEN_DURATION);
				// Fades the count and label in, and pulses the whole container between 1 and 1.1x
				// scale without end; the disable branch kills that pulse.
				DOTween.ToAlpha(()=> PacksCount.color, x => PacksCount.color = x, 1.0f, UI_TWEEN_DURATION)
					.SetTarget(PacksCount);
				DOTween.ToAlpha(()=> PacksText.color, x => PacksText.color = x, 1.0f, UI_TWEEN_DURATION)
					.SetTarget(PacksText);
				PacksContainer.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
			}
		} else {
			if (PacksButton.enabled) {
				PacksButton.DOKill();
				PacksIcon.DOKill();
				PacksCount.DOKill();
				PacksText.DOKill();
				PacksContainer.DOKill();
				
				PacksButton.enabled = false;
				PacksIcon.DOFade(0.5f, UI_TWEEN_DURATION);
				DOTween.ToAlpha(()=> PacksCount.color, x => PacksCount.color = x, 0.0f, UI_TWEEN_DURATION)
					.SetTarget(PacksCount);
				DOTween.ToAlpha(()=> PacksText.color, x => PacksText.color = x, 0.0f, UI_TWEEN_DURATION)
					.SetTarget(PacksText);
			}
		}
	}

	/// <summary>
	/// Waits for the daily challenge, inbox and tutorial services, loads the challenges, updates
	/// the quest button, then starts a check for pending rewards without waiting for it.
	/// </summary>
	protected IEnumerator ConfigureQuestUI() {
		while (!_dailyChallengeService.IsReady || !_serverMessageInbox.IsReady || !_tutorialTracker.IsReady) { yield return null; }
		UpdateCurrentDailyChallenges();
		UpdateQuestUI(_currentChallenges);
		StartCoroutine(CheckPendingDailyChallengeRewards());
	}

	/// <summary>
	/// Leaves _currentChallenges null while the tutorial is not complete; otherwise copies the
	/// service list and sorts it by TimeLeft, soonest first.
	/// </summary>
	protected void UpdateCurrentDailyChallenges() {
		_currentChallenges = null;
		if (_tutorialTracker.IsReady && _tutorialTracker.HasCompletedTutorial()) {
			_currentChallenges = new List<DailyChallenge>(_dailyChallengeService.CurrentChallenges);
			_currentChallenges.Sort((c1, c2) => c1.TimeLeft.CompareTo(c2.TimeLeft));
		}
		// Next refresh is 00:00 of the next server day: a server time of 14:30 gives midnight that
		// follows it.
		_challengeRefresh = DateUtils.ServerTime.AddDays(1).Date;
	}

	/// <summary>
	/// Three states: no challenge list gives a disabled, invisible button (alpha 0); a list with no
	/// active challenge gives a disabled, half-faded button; an active challenge gives an enabled,
	/// fully visible button.
	/// </summary>
	protected void UpdateQuestUI(List<DailyChallenge> challenges) {
		DailyQuestButton.image.DOKill();
		DailyQuestButtonText.DOKill();
		DailyQuestTimeLeftText.DOKill();

		float newAlpha = 0;
		if (challenges == null) {
			DailyQuestButton.enabled = false;
		} else {
			bool hasActive = challenges.Find(x => x.IsActive) != null;
			if (!hasActive) {
				DailyQuestButton.enabled = false;
				newAlpha = 0.5f;
			} else {
				DailyQuestButton.enabled = true;
				newAlpha = 1f;
			}
		}

		DailyQuestButton.image.DOFade(newAlpha, UI_TWEEN_DURATION);
		DOTween.ToAlpha(() => DailyQuestButtonText.color, x => DailyQuestButtonText.color = x, newAlpha, UI_TWEEN_DURATION)
			.SetTarget(DailyQuestButtonText);
		DOTween.ToAlpha(() => DailyQuestTimeLeftText.color, x => DailyQuestTimeLeftText.color = x, newAlpha, UI_TWEEN_DURATION)
			.SetTarget(DailyQuestTimeLeftText);
	}

	/// <summary>
	/// Loads the saved music and sound effect volumes, using the AudioManager defaults when none
	/// are saved, applies them to the mixer and saves them back so the defaults are stored after
	/// the first run.
	/// </summary>
	public void UpdateSoundLoopsForScene() {
		// Play appropriate soundtrack
		var audio = Registry.Find<AudioManager>();
		var currentVolume = PlayerPrefs.GetFloat("BgmVolume", Registry.Find<AudioManager>().DefaultStartingMusicVol);
		audio.MasterAudio.SetFloat("BgmVolume", currentVolume);
		PlayerPrefs.SetFloat("BgmVolume", currentVolume);
		var sfxVolume = PlayerPrefs.GetFloat("SfxVolume", Registry.Find<AudioManager>().DefaultStartingSFXVol);
		audio.MasterAudio.SetFloat("SfxVolume", sfxVolume);
		PlayerPrefs.SetFloat("SfxVolume", sfxVolume);
		// Game music fades out over 2 s; the menu music is started only if it is not already
		// playing, so a return to the menu does not restart it.
		if (audio.IsSoundPlaying(AudioSourceEnum.GAMEHIPHOPMUSIC)) audio.FadeOutLoopAndKill(AudioSourceEnum.GAMEHIPHOPMUSIC, 2.0f);
		if (!audio.IsSoundPlaying(AudioSourceEnum.INTROHIPHOPMUSIC)) {
			// Starts at volume 0 and is handed to FadeAudio with 0.7 and 3.0 so it does not start
			// at full volume.
			var audioSrc = audio.PlaySound(AudioSourceEnum.INTROHIPHOPMUSIC);
			audioSrc.volume = 0f;
			audio.FadeAudio(audioSrc, 0.7f, 3.0f);
		}
	}

	/* FTUE */

	private void ShowMainMenuUIForFTUE(bool value = true) {
		TopBarUI.SetActive(value);
		PrimaryMenu.SetActive(value);
		BottomBarUI.SetActive(value);
	}

	/// <summary>
	/// First-time team setup: pick a team, save it, buy the starter action and player packs,
	/// refresh the collections, then build a first playbook and roster if none exist, and mark the
	/// "starter_pack" step seen. A closed team picker ends the coroutine before anything is saved.
	/// </summary>
	private IEnumerator ShowFTUETeamSelect() {
		var viewData = new TeamSelectDialog.ViewData();
		viewData.CallToActionText = "TAP A TEAM";
		viewData.TitleBarText = "SELECT STARTER TEAM";
		viewData.SelectedTitleIntro = "START AS THE";
		// While the tutorial is not complete the team picker has no close button, so a team must
		// be picked.
		if (!_tutorialTracker.HasCompletedTutorial())
			viewData.HasCloseButton = false; //Don't allow to close the popup if tutorial is not completed

		var tracker = DialogManager.Instance.Display<TeamSelectDialog.ViewData, Team>(DialogManagerViews.TEAM_SELECT_DIALOG, viewData);
		yield return tracker.DialogCoroutine;
		if (tracker.DialogOutput == null) {
			yield break;
		}

		// The team id is saved before any purchase.
		yield return StartCoroutine(_accountService.SaveTeamId(tracker.DialogOutput));

		var waitData = new WaitForTransitionView.Input();
		waitData.Message = "LOADING WARM-UPS";
		PopupManager.Instance.Display<WaitForTransitionView.Input, bool>(PopupManagerViews.WAIT_FOR_TRANSITION_VIEW, waitData);

		//Purchase Starter Deck
		var teamId = tracker.DialogOutput.Abbreviation;
		AssetBundles.Instance.DownloadImagesForTeam(teamId);
		yield return this.WaitFor(_storeService.PurchaseStarterActionPack());
		yield return this.WaitFor(_storeService.PurchaseStarterPlayerPack(teamId));
		yield return this.WaitFor(_inventoryService.RefreshCollections());

		//Create Action Card Deck
		if (_deckService.GetActionCardDecks().Length == 0) {
			// The new playbook is filled only with action cards whose PlayType is DEFENSE.
			yield return this.WaitFor(_deckService.CreateActionCardDeck("Playbook 1"));
			var actionDecks = _deckService.GetActionCardDecks();
			var actionDeck = actionDecks[0];

			// Load the available action cards that match the play type of the deck
			var deckService = Registry.Find<IDeckService>();
			var starterCards = deckService.GetActionCardInstances();
			var starterActions = new List<ActionCardInstance>();
			foreach (var item in starterCards) {
				if (item.PlayType == PlayType.DEFENSE) starterActions.Add(item);
			}
			actionDeck.Load(starterActions);
			yield return this.WaitFor(_deckService.UpdateActionCardDeck(actionDeck));
		}

		// Create Player Card Deck
		if (_deckService.GetPlayerCardDecks().Length == 0) {
			yield return this.WaitFor(_deckService.CreatePlayerCardDeck("Roster 1", teamId));
			var playerDecks = _deckService.GetPlayerCardDecks();
			var playerDeck = playerDecks[0];

			var allCards = _deckService.GetPlayerCardInstances();
			var starterPlayers = new List<PlayerCardInstance>(allCards);
			// Despite its name, after this loop lowest is the first non-POINT card with the
			// highest Offense + Defense total, and that card is removed so the roster gets every
			// other player card.
			PlayerCardInstance lowest = null;
			foreach (var playerInstance in starterPlayers) {
				if (playerInstance.Position == Position.POINT) continue;
				if (lowest == null) {
					lowest = playerInstance;
					continue;
				}

				int lastItterationTotal = lowest.Offense + lowest.Defense;
				int curItterationTotal = playerInstance.Offense + playerInstance.Defense ;
				if (curItterationTotal > lastItterationTotal) {
					lowest = playerInstance;
					continue;
				}
			}
			// When every card is a POINT card, lowest stays null and no card is removed.
			starterPlayers.Remove(lowest);

			playerDeck.Load(starterPlayers);		

			yield return this.WaitFor(_deckService.UpdatePlayerCardDeck(playerDeck));
		}

		// Marked only after both decks exist, so a run that stops early repeats this setup next
		// time.
		_tutorialTracker.MarkStepAsSeen("starter_pack");
	}

	/// <summary>
	/// Checks the tutorial steps in a fixed order and runs only the first one not yet done: starter
	/// pack, practice, roster edit, playbook edit, first game via the solo button, first game
	/// directly, opening packs, store reminder, starter bundle offer. After that it shows the
	/// rating prompt if the tutorial is complete.
	/// </summary>
	private IEnumerator CheckForActiveTutorialStep() {
		//Prompt for starter deck
		if (!_tutorialTracker.HasStarterPack()) {
			// Awaited so the checks below do not run while the starter pack setup is still going.
			yield return StartCoroutine(PromptForStarterPack());
		} else if (!_tutorialTracker.HasSeenStep("practice", false)) {
			//Play FTUE Practice
			yield return StartCoroutine(PromptPlayFTUEPractice());
		} else if (_tutorialTracker.HasSeenStep("practice", false) && !_tutorialTracker.HasSeenTeamPhase()) {
			// Only the primary menu stays visible so the roster button is the one thing to tap.
			TopBarUI.SetActive(false);
			BottomBarUI.SetActive(false);
			PrimaryMenu.SetActive(true);

			var refs = FindObjectOfType<MainMenuTutorialReferences>();
			var targets = new List<GameObject> {
				refs.RosterButton
			};

			// RemoveAllListeners drops the listeners added in code, so a tap only clears the
			// tutorial and opens the deck manager through EditFTUEDeck.
			var btn = refs.RosterButton.GetComponent<Button>();
			var arrowTargets = new List<ArrowTarget> {
				new ArrowTarget(refs.RosterButton, ArrowTarget.Direction.RIGHT, new Vector2(-200, 0))
			};

			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(EditFTUEDeck);

			var sheen = btn.GetComponentInChildren<Sheen>();
			if (sheen != null) sheen.enabled = false;

			//show ftue instruction on how to edit deck
			var tvData = new TutorialViewData();
			tvData.Title = "ADD YOUR NEW CARDS";
			tvData.Message = "\nTap <color=#0096FF><b>MANAGE</b></color>\nto add your Player and Action cards.";
			tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
			tvData.ShowCloseButton = false;
			tvData.AllowClickThroughs = false;
			tvData.YOffset = 400;
			tvData.BackgroundAlpha = 0.75f;
			tvData.AnnouncerDelay = -1;
			tvData.ArrowTargets = arrowTargets;
			tvData.TargetObjects = targets;

			var tracker = TutorialManager.ShowMessage(tvData);
			yield return tracker.DialogCoroutine;
		} else if (_tutorialTracker.HasSeenTeamPhase() && !_tutorialTracker.HasSeenPlaybookPhase()) {
			var refs = FindObjectOfType<MainMenuTutorialReferences>();
			var targets = new List<GameObject> {
				refs.RosterButton
			};

			var btn = refs.RosterButton.GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(EditFTUEDeck);

			var sheen = btn.GetComponentInChildren<Sheen>();
			if (sheen != null) sheen.enabled = false;

			var tvData = new TutorialViewData();
			tvData.Title = "ADD NEW ACTION CARDS";
			tvData.Message = "\nTap <color=#0096FF><b>MANAGE</b></color>\nto add your Action cards.";
			tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
			tvData.ShowCloseButton = false;
			tvData.AllowClickThroughs = false;
			tvData.YOffset = 400;
			tvData.TargetObjects = targets;
			tvData.AnnouncerDelay = -1;

			var tracker = TutorialManager.ShowMessage(tvData);
			yield return tracker.DialogCoroutine;
		} else if (_tutorialTracker.HasSeenPlaybookPhase() && !_tutorialTracker.HasSeenStep("first_game", false)) {
			var targets = new List<GameObject> {
				SoloButton.gameObject
			};

			// This drops the OnSolo listener added in InitializeButtons, so SOLO starts the first
			// tutorial game instead of opening the solo submenu.
			SoloButton.onClick.RemoveAllListeners();
			SoloButton.onClick.AddListener(PlayFTUEGame1);
			var sheen = SoloButton.GetComponentInChildren<Sheen>();
			if (sheen != null) sheen.enabled = false;

			var tvData = new TutorialViewData();
			tvData.Title = "START A SCRIMMAGE";
			tvData.Message = "\nTap <color=#FF0000><b>SOLO</b></color>\nto begin a practice game.";
			tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
			tvData.ShowCloseButton = false;
			tvData.AllowClickThroughs = false;
			tvData.BackgroundAlpha = 0.75f;
			tvData.YOffset = 20;
			tvData.TargetObjects = targets;

			var tracker = TutorialManager.ShowMessage(tvData);
			yield return tracker.DialogCoroutine;
		} else if (!_tutorialTracker.HasSeenStep("first_game", false)) {
			//Play BOS Game 1
			yield return StartCoroutine(PlayFTUEGame1Co());
		} else if (_tutorialTracker.HasSeenStep("first_game", false) && !_tutorialTracker.HasSeenStep("packs1", false)) {
			// Points at the packs container and rewires the packs button so a tap clears the
			// tutorial before opening the pack scene.
			var refs = FindObjectOfType<MainMenuTutorialReferences>();
			var targets = new List<GameObject> {
				refs.PacksContainer
			};

			var btn = refs.PacksButton;
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(OnPacksTappedFTUE);

			var arrowTargets = new List<ArrowTarget> {
				new ArrowTarget(refs.PacksContainer, ArrowTarget.Direction.DOWN, new Vector2(3.0f, 1.0f))
			};

			var tvData = new TutorialViewData();
			tvData.Title = "RECENT ACQUISITIONS";
			tvData.Message = "\nTap the <color=#FF0000>PACKS</color> button to open your new Pack.";
			tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
			tvData.ShowCloseButton = false;
			tvData.AllowClickThroughs = false;
			tvData.BackgroundAlpha = 0.8f;
			tvData.YOffset = 200;
			tvData.TargetObjects = targets;
			tvData.ArrowTargets = arrowTargets;

			var tracker = TutorialManager.ShowMessage(tvData);
			yield return tracker.DialogCoroutine;
		} else if (_tutorialTracker.ShowStoreDialogReminder()) {
			// Marked seen before the message is shown, so closing the app during it does not show
			// it again.
			_tutorialTracker.MarkStepAsSeen("store_reminder");

			var tvData = new TutorialViewData();
			tvData.Title = "More Cards, More Strategy";
			tvData.Message = "Win games to earn packs. Or visit the <color=#35902B>STORE</color>.";
			tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
			tvData.ShowCloseButton = true;
			tvData.AllowClickThroughs = false;
			tvData.BackgroundAlpha = 0.2f;
			tvData.YOffset = 200;

			var tracker = TutorialManager.ShowMessage(tvData);
			yield return tracker.DialogCoroutine;

			// Start left the primary menu hidden for this case, so it is shown after the reminder
			// closes.
			ShowPrimaryMenu(true);
		} else if (!_tutorialTracker.HasSeenStep("seen_starter_bundle", false)) {
			// The offer shows only after more than 4 ranked games or an account older than 5 days:
			// 3 wins plus 2 losses make 5 games and qualify.
			TimeSpan age = DateUtils.ServerTime - Account.Instance.CreatedAt;
			int totalRankedGamesPlayed = Account.Instance.Ranking.Wins + Account.Instance.Ranking.Losses;
			if(totalRankedGamesPlayed > 4 || age.TotalDays > 5)
			{
				yield return StartCoroutine(ShowStarterBundleOffer());		
			}
		
		}

		// Runs after any of the branches above, including ones that ended in a scene load.
		if (_tutorialTracker.HasCompletedTutorial()) {
			// Show Rating Dialog
			ShowRatingDialog();
		}
	}

	/// <summary>
	/// Tutorial variant of the packs tap: clears the tutorial overlay before the pack scene loads.
	/// </summary>
	public void OnPacksTappedFTUE() {
		TutorialManager.Instance.Clear();
		OnPacks();
	}
	
	private void EditFTUEDeck() {
		TutorialManager.Instance.Clear();
		OnManage();
	}
	
	/// <summary>
	/// Shows the starter bundle popup under a tutorial message that has "No, Thanks" and "YES!"
	/// options. Yes runs the purchase; no marks the offer seen so it is not shown again; either way
	/// it refreshes the packs UI and hides the spinner.
	/// </summary>
	private IEnumerator ShowStarterBundleOffer() {
		var starterBundle = DataCache.Find<Product>(STARTER_BUNDLE_PRODUCT_ID);
		if (starterBundle == null) yield break;
		var starterBundlePrice = _storeService.GetLocalizedPriceString(starterBundle);

		// Get the popup up and have it be mostly transparent
		var data = new StarterBundleOfferData();
		// The bundle popup is kept so it can be closed once the tutorial message returns.
		var starterBundleDialog =
			PopupManager.Instance.Display<StarterBundleOfferData, bool>(PopupManagerViews.STARTER_BUNDLE_OFFER, data);

		var tvData = new TutorialViewData();
		tvData.Title = "ONE-TIME OFFER!";
		tvData.Message = starterBundle.Description + " Buy now for the discounted price of <color=#FF0000>" +
		                 starterBundlePrice + "</color>?";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.ShowCloseButton = true;
		tvData.AllowClickThroughs = false;
		tvData.BackgroundAlpha = 0.2f;
		tvData.AnnouncerDelay = 0;
		tvData.YOffset = 40;
		tvData.HasOptionButtons = true;
		tvData.Option1Text = "No, Thanks";
		tvData.Option2Text = "YES!";

		// The tutorial message's bool output is the player's choice.
		var tracker = TutorialManager.ShowMessage(tvData);

		// Hide the click blocker so they can continue tapping toward the takeover
		PopupManager.Instance.ClickBlocker.gameObject.SetActive(false);
		yield return tracker.DialogCoroutine;

		starterBundleDialog.View.Close();
		// A failed purchase leaves "seen_starter_bundle" unmarked, so the offer can appear again
		// on a later visit.
		if (tracker.DialogOutput) {
			yield return StartCoroutine(PurchaseStarterBundle(starterBundle));
		} else {
			_tutorialTracker.MarkStepAsSeen("seen_starter_bundle");
		}

		UpdatePacksUI();

		// Stops the spinner by the same name it was started with in PurchaseStarterBundle.
		StopCoroutine("AnimateSpinner");
		LoadingSpinner.SetActive(false);
	}

	/// <summary>
	/// With the "skip_tutorial" admin setting, it marks the pack steps seen and runs the team and
	/// deck setup at once. Otherwise, if practice was not seen, it hides the menu and starts the
	/// practice prompt without waiting for it.
	/// </summary>
	private IEnumerator PromptForStarterPack() {
		if (AdminSettings.IsSet("skip_tutorial")) {
			_tutorialTracker.MarkStepAsSeen("packs1");
			_tutorialTracker.MarkStepAsSeen("starter_pack");

			var viewData = new TeamSelectDialog.ViewData();
			viewData.CallToActionText = "TAP A TEAM";
			viewData.TitleBarText = "SELECT STARTER TEAM";
			viewData.SelectedTitleIntro = "START AS THE";
			// Unlike ShowFTUETeamSelect, this picker never has a close button and the decks take
			// every owned card, not just defense action cards or all players minus one.
			viewData.HasCloseButton = false; // Don't allow to close the popup (no exceptions in this case)

			var teamTracker = DialogManager.Instance.Display<TeamSelectDialog.ViewData, Team>(DialogManagerViews.TEAM_SELECT_DIALOG, viewData);
			yield return teamTracker.DialogCoroutine;
			if (teamTracker.DialogOutput == null) {
				yield break;
			}

			yield return StartCoroutine(_accountService.SaveTeamId(teamTracker.DialogOutput));

			var teamId = teamTracker.DialogOutput.Abbreviation;
			var waitTracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input() { Title = "CREATING TEAM" });
			AssetBundles.Instance.DownloadImagesForTeam(teamTracker.DialogOutput.Abbreviation);
			yield return this.WaitFor(_storeService.PurchaseStarterActionPack());
			yield return this.WaitFor(_storeService.PurchaseStarterPlayerPack(teamId));
			yield return this.WaitFor(_inventoryService.RefreshCollections());

			if (_deckService.GetActionCardDecks().Length == 0) {
				yield return this.WaitFor(_deckService.CreateActionCardDeck("Playbook 1"));
				var actionDeck = _deckService.GetActionCardDecks()[0];
				var starterActions = new List<ActionCardInstance>(_deckService.GetActionCardInstances());

				actionDeck.Load(starterActions);
				yield return this.WaitFor(_deckService.UpdateActionCardDeck(actionDeck));
			}

			if (_deckService.GetPlayerCardDecks().Length == 0) {
				yield return this.WaitFor(_deckService.CreatePlayerCardDeck("Roster 1", teamId));
				var playerDeck = _deckService.GetPlayerCardDecks()[0];
				var starterPlayers = new List<PlayerCardInstance>(_deckService.GetPlayerCardInstances());

				playerDeck.Load(starterPlayers);	
				yield return this.WaitFor(_deckService.UpdatePlayerCardDeck(playerDeck));
			}

			waitTracker.View.Close();
			ShowPrimaryMenu(true);

		} else if (!_tutorialTracker.HasSeenStep("practice", true)) {
			// The main menu UI stays hidden while the practice prompt runs; the practice scene
			// load then replaces the scene.
			ShowMainMenuUIForFTUE(false);
			StartCoroutine(PromptPlayFTUEPractice());
		}
	}

	/// <summary>
	/// Shows the welcome message, runs the team setup if there is no starter pack yet, then loads
	/// the practice scene. The scene load happens even when the team picker returned nothing.
	/// </summary>
	private IEnumerator PromptPlayFTUEPractice() {
		yield return new WaitForSeconds(0.3f); // Wait for menu animation

		var tvData = new TutorialViewData();
		tvData.AnnouncerDelay = 0;
		tvData.Title = "WELCOME TO MELTANIA BREAKAWAY";
		tvData.Message = "It's time for some warm-ups.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.YOffset = 20;
		tvData.BackgroundAlpha = 0.0f;
		tvData.ShowCloseButton = true;
		tvData.PlayWhoosh = false;

		var tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;

		TutorialManager.Instance.Clear();
		// Checked again because this coroutine can also start from CheckForActiveTutorialStep,
		// where the starter pack may already exist.
		if (!_tutorialTracker.HasStarterPack()) {
			yield return StartCoroutine(ShowFTUETeamSelect());
		}
		SceneTransition.LoadSceneWithText("Practice", "LOADING WARM-UPS", true, false);
	}

	private void PlayFTUEGame1() {
		StartCoroutine(PlayFTUEGame1Co());
	}

	/// <summary>
	/// Clears popups and tutorial messages, waits for the deck service, then launches the
	/// "first_game" match: the player wins the jump ball, two quarters, no overtime, with the first
	/// action deck.
	/// </summary>
	private IEnumerator PlayFTUEGame1Co() {
		PopupManager.Instance.Clear();
		TutorialManager.Instance.Clear();

		var directives = new GameEngineDirectives();
		yield return this.WaitUntil(() => _deckService.IsReady);
		directives.FirstToPlay = GameEngineDirectives.JumpballWinner.PLAYER;
		directives.Quarters = 2;
		directives.AllowOvertime = false;
		// GetActionCardDecks()[0] needs at least one playbook, which the starter pack setup
		// creates.
		FTUEGame.Launch("first_game", _deckService.GetActionCardDecks()[0].Id, null, directives);
	}

	private void HideTransitionOverlay() {
		PopupManager.Instance.Clear();
	}

	/// <summary>
	/// Runs the spinner during the purchase. Success marks the offer seen and refreshes the account
	/// and collections; failure, or a null result, shows an error popup. The spinner is stopped on
	/// both paths.
	/// </summary>
	private IEnumerator PurchaseStarterBundle(Product product) {
		StartCoroutine("AnimateSpinner");
		var purchaseOp = _storeService.Purchase(product, null);
		yield return this.WaitFor(purchaseOp);
		var popupData = new GenericPopupData();
		popupData.YesNo = false;
		// A null purchase result is treated the same as a failed status.
		if (purchaseOp.Value == null || purchaseOp.Value.Status != PurchaseStatus.SUCCESSFUL) {
			popupData.TitleText = "PURCHASE ERROR";
			popupData.MessageText = "An error occurred.\nPlease try again later.";
			var tracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
			yield return tracker.DialogCoroutine;
		} else {
			// Mark the step as seen
			_tutorialTracker.MarkStepAsSeen("seen_starter_bundle");
			// Refresh user/inventory so that cards are visible
			yield return _accountService.RefreshAccount();
			yield return _inventoryService.RefreshCollections();
		}
		StopCoroutine("AnimateSpinner");
		LoadingSpinner.SetActive(false);
	}

	/// <summary>
	/// Spins forever and ends only when it is stopped by name; stopping it does not deactivate the
	/// spinner, so callers also call SetActive(false).
	/// </summary>
	private IEnumerator AnimateSpinner() {
		LoadingSpinner.SetActive(true);
		while (true) {
			// -300 degrees per second around the z axis, scaled by frame time so the speed does
			// not depend on frame rate.
			LoadingSpinner.transform.Rotate(Vector3.forward * Time.deltaTime * -300);
			yield return null;
		}
	}

	// Asking for ratings
	void ShowRatingDialog() {
		EtceteraAndroid.askForReview(
			5,											// min day count
			48,											// min hour count
			96,											// min launch count
			"Rate MELTANIA Breakaway",						// title
			"If you enjoy playing MELTANIA Breakway, please rate it. Thanks!",	// message
			false);										// immediate
	}

}
