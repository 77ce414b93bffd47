/*
 * Runs the basketball practice tutorial scene as one long coroutine chain: Start lays out the UI,
 * picks two owned player cards, then runs the intro, two-point drills, three-point drills,
 * pressured shooting, the switch to defense and the defense drill in order. Reward popups are
 * added between phases only while the tutorial is not yet complete. Each phase owns the shared
 * Meter, sets a hit delegate on it, and polls a private phase flag that a praise or completion
 * path clears to let the chain move on. Retry dialogs restart the meter without leaving the phase.
 * EndPractice marks the practice seen and loads the next scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TC;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Main controller for tutorial practice.
/// </summary>
public class PracticeManager : MonoBehaviour, IObjectRegistryClient
{
	#region Const

	/// <summary>
	/// Base meter speed for each phase; a phase sets Meter.BaseSpeed to one of these before
	/// starting the meter, and the praise dialogs and pressured phase also set it to zero to hold
	/// the meter still.
	/// </summary>
	const float INTRO_METER_SPEED = 40.0f;
	const float TWOS_METER_SPEED = 27.0f;
	const float THREES_METER_SPEED = 29.0f;
	const float PRESSURE_METER_SPEED = 31.0f;
	const float DEFENSE_METER_SPEED = 35.0f;

	/// <summary>
	/// Vertical offsets handed to TutorialViewData.YOffset; the two-point intro uses
	/// TOP_TUTE_DIALOG_Y minus 320, which is 400.
	/// </summary>
	const float TOP_TUTE_DIALOG_Y = 720.0f;
	const float MIDDLE_TUTE_DIALOG_Y = 430.0f;
	const float MIDDLE_TUTE_DIALOG_DEFENSE_Y = 500.0f;
	const float ANNOUNCER_DELAY = 0.1f;

	/// <summary>
	/// Half-cycle length of the yoyo bounce on shot dots and stat labels, so one grow-and-shrink
	/// takes 0.9 seconds.
	/// </summary>
	const float COUNT_BOUNCE_DURATION = 0.45f;

	#endregion


	#region Public

	public GameObject ShotRigPrefab;
	public MultiHitMeter Meter;

	public GameObject PointLabelOverlays;
	public TextMeshProUGUI ThreePointLabel;
	public TextMeshProUGUI TwoPointLabelLeft;
	public TextMeshProUGUI TwoPointLabelRight;

	public Transform IntroLocationOffense;
	public Transform OffenseDockedLocation;
	public Transform IntroLocationDefense;
	public Transform DefenseDockedLocation;
	public Transform Player2LocationDefense;
	public Transform Player1;
	public PlayerCardInstance Player1CardInstance;
	public PlayerCardDiamondView Player1DiamondView;
	public GameObject Player1DiamondViewOffTab;
	public GameObject Player1DiamondViewDefTab;
	public Transform Player2;
	public PlayerCardInstance Player2CardInstance;
	public PlayerCardDiamondView Player2DiamondView;
	public GameObject Player2DiamondViewOffTab;
	public GameObject Player2DiamondViewDefTab;
	public GameObject DialogBackdrop;
	public GameObject TutorialBackdrop;
	public Transform Camera;
	public Transform OffenseCameraLocation;
	public Transform DefenseCameraLocation;


	public Transform OffenseHoop;
	public Transform DefenseHoop;
	public BallAnimations Animations;

	public GameObject BottomCallToActionUI;
	public TextMeshProUGUI BottomCallToAction;
	public GameCameraRig Rig;

	/// <summary>
	/// Phase flags: each phase coroutine sets its own flag and then polls it every frame, and the
	/// matching praise dialog or hit delegate clears it to end the phase. The praise flags keep a
	/// dialog from running twice when more than one tween completion reaches the target.
	/// </summary>
	private bool _inShooting2sPhase = false;
	private bool _inShooting3sPhase = false;
	private bool _seen2PointPraise = false;
	private bool _seen3PointPraise= false;

	// Free shooting HUD
	public GameObject FreeShootingUI;
	public Image TwoPointProgressMeter;
	public TextMeshProUGUI TwoPointText;
	public Image TwoPointSwatch;
	public GameObject TwoPointCheckmark;
	public Image ThreePointProgressMeter;
	public Image ThreePointSwatch;
	public TextMeshProUGUI ThreePointText;
	public GameObject ThreePointCheckmark;
	public Image ThreePointProgressCover;
	public Button BackButton;

	private bool _inPressuredShootingPhase = false;
	private bool _seenPressuredPraise = false;
	private bool _inDefensePhase = false;
	private bool _practiceComplete = false;
	/// <summary>
	/// _showEdgeWarning guards EdgeWarningDialog against a second start and keeps LoopEdgeSparks
	/// looping; _seenEdgeWarning is set only after that dialog closes and releases
	/// PressuredShooting.
	/// </summary>
	private bool _showEdgeWarning = false;
	private bool _seenEdgeWarning = false;
	/// <summary>
	/// Meter background colour captured in Start before any phase blackens it, so later phases can
	/// restore it.
	/// </summary>
	private Color _originalMeterBgColor;
	#endregion


	#region Private

	/// <summary>
	/// First owned card that is not in the first deck; SetupPlayerImages skips it when choosing the
	/// two shown players.
	/// </summary>
	private PlayerCardInstance PracticeRewardPlayer;

	#endregion


	#region Object Dependencies

	/// <summary>
	/// Filled by InjectObjectRegistryDependencies in Awake, so these are null until Awake has run.
	/// </summary>
	[ObjectRegistryDependency]
	protected IDeckService _deckService;
	[ObjectRegistryDependency]
	protected ITutorialTracker _tutorialTracker;

	#endregion


	#region Unity Callbacks

	/// <summary>
	/// Awake turns the rig's Parallax off when present, injects the registry dependencies, and
	/// decides whether the back button will exist: only when the tutorial is already complete does
	/// it get a listener and appear one second later through Invoke by method name. On a first run
	/// it stays hidden with no listener, so the practice cannot be left early.
	/// </summary>
	public void Awake()
	{
		Parallax p = Rig.GetComponent<Parallax>();
		if (p != null)
		{
			p.enabled = false;
		}
		this.InjectObjectRegistryDependencies();

		ITutorialTracker tuts = Registry.Find<ITutorialTracker>();
		if (tuts.HasCompletedTutorial())
		{
			BackButton.onClick.AddListener(OnBackButtonPressed);
			BackButton.gameObject.SetActive(false);
			Invoke("ShowBackButton", 1f);
		}
		else
		{
			BackButton.gameObject.SetActive(false);
		}
	}

	private void ShowBackButton()
	{
		BackButton.gameObject.SetActive(true);
	}

	// Back button press
	private void OnBackButtonPressed()
	{
		// Disabling the button before anything else keeps a second press from starting another
		// EndPractice and another scene load.
		BackButton.interactable = false;
		BackButton.enabled = false;
		// StartCoroutine runs EndPractice's body up to its first yield at once, so the practice
		// step is marked seen and its scene load requested before the tutorial and dialog managers
		// are cleared.
		StopScenePhases();
		StartCoroutine(EndPractice());
		TutorialManager.Instance.Clear();
		DialogManager.Instance.Clear();
		SceneTransition.LoadScene("MainMenu", string.Empty, true, true);
	}

	// Stops all the coroutines (in the correct order they are created)
	// if user quick quits the scene
	private void StopScenePhases()
	{
		// StopCoroutine with a string only stops coroutines started with the matching string
		// overload, which is how Start launches every phase listed here.
		StopCoroutine("ShowFirstCardReward");
		StopCoroutine("IntroScene");
		StopCoroutine("Shooting2s");
		StopCoroutine("Shooting3s");
		StopCoroutine("PressuredShooting");
		StopCoroutine("ShowSecondCardReward");
		StopCoroutine("SwitchToDefense");
		StopCoroutine("DoDefense");
		StopCoroutine("ShowWarmupRewards");
	}

	// Play Phase Coroutines

	public IEnumerator Start()
	{
		// Unity runs an IEnumerator Start as a coroutine, so the setup below happens on the first
		// frame and the phases then run one after another, each yield waiting for the named phase
		// to finish.
		PopupManager.Instance.Clear();
		DialogManager.Instance.Clear();
		SceneTransition.WaitForScene = false;
		DialogBackdrop.SetActive(false);
		ShowBottomCallToAction(false, false);
		FreeShootingUI.SetActive(false);
		PointLabelOverlays.SetActive(false);
		TwoPointCheckmark.SetActive(false);
		ThreePointCheckmark.SetActive(false);
		// Must be read before any phase recolours the meter; Shooting2s and PressuredShooting
		// restore this value.
		_originalMeterBgColor = Meter.NormalSection.Image.color;

		TwoPointProgressMeter.fillAmount = 0f;
		ThreePointProgressMeter.fillAmount = 0f;

		// Ignore progress meters for now
		FreeShootingUI.SetActive(false);
		ThreePointLabel.gameObject.SetActive(false);

		// Setup the player images
		SetupPlayerImages();

		ITutorialTracker tuts = Registry.Find<ITutorialTracker>();

		if (!tuts.HasCompletedTutorial())
		{
			// Reward popups only run while the tutorial is incomplete; a returning player goes
			// straight from the intro through the drills to EndPractice.
			yield return StartCoroutine("ShowFirstCardReward");
		}
		yield return StartCoroutine("IntroScene");
		yield return StartCoroutine("Shooting2s");
		yield return StartCoroutine("Shooting3s");
		yield return StartCoroutine("PressuredShooting");
		yield return StartCoroutine("SwitchToDefense");
		if (!tuts.HasCompletedTutorial())
		{
			yield return StartCoroutine("ShowSecondCardReward");
		}
		yield return StartCoroutine("DoDefense");
		if (!tuts.HasCompletedTutorial())
		{
			yield return StartCoroutine("ShowWarmupRewards");
		}
		// Started without waiting because EndPractice only marks the step and requests a scene
		// load before its yield break.
		StartCoroutine("EndPractice");
	}

	/// <summary>
	/// Hides both players' stat labels and tabs, chooses the reward card and the two shown players,
	/// and loads each player's diamond texture. PracticeRewardPlayer becomes the first owned card
	/// missing from deck 0. The rest are sorted by Offense, highest first, and the first two become
	/// Player1 and Player2. Example: offenses 8, 6 and 5 where the 6 is not in the deck give
	/// Player1 = 8 and Player2 = 5. With fewer than two candidates left, the unfilled slot stays
	/// null.
	/// </summary>
	private void SetupPlayerImages()
	{
		Player1DiamondView.Offense.gameObject.SetActive(false);
		Player1DiamondView.Defense.gameObject.SetActive(false);
		Player1DiamondViewOffTab.SetActive(false);
		Player1DiamondViewDefTab.SetActive(false);

		Player2DiamondView.Offense.gameObject.SetActive(false);
		Player2DiamondView.Defense.gameObject.SetActive(false);
		Player2DiamondViewOffTab.SetActive(false);
		Player2DiamondViewDefTab.SetActive(false);

		// Get the player cards we have
		PlayerCardInstance[] pcis = _deckService.GetPlayerCardInstances();
		// Only the first deck is compared; a card counts as the reward card when no item in that
		// deck shares its Id.
		PlayerCardDeck deck = _deckService.GetPlayerCardDecks()[0];
		foreach (PlayerCardInstance player in pcis)
		{
			if (deck.Items.FirstOrDefault(x => x.Id == player.Id) == null)
			{
				PracticeRewardPlayer = player;
				break;
			}
		}

		List<PlayerCardInstance> sortedPlayers = pcis.OrderByDescending(x => x.Offense).ToList();

		// Set the first two images as the two player we'll show
		Player1CardInstance = null;
		Player2CardInstance = null;
		foreach (PlayerCardInstance p in sortedPlayers)
		{
			if (p == PracticeRewardPlayer)
			{
				continue;
			}
			if (Player1CardInstance == null)
			{
				Player1CardInstance = p;
			}
			else if (Player2CardInstance == null)
			{
				Player2CardInstance = p;
			}
			if (Player1CardInstance != null && Player2CardInstance != null)
			{
				break;
			}
		}
		// Looks for a per-player diamond texture under Resources by the card's Media name, falls
		// back to the team logo, and leaves the material unchanged if both loads return null.
		Texture p1Texture = Resources.Load<Texture>("Textures/Cards/Player/Diamond/" + Player1CardInstance.Media);
		if (p1Texture == null)
		{
			p1Texture = GetTeamLogo(Player1CardInstance);
		}
		if (p1Texture != null)
		{
			Player1DiamondView.CardImage.material.mainTexture = p1Texture;
		}

		Texture p2Texture = Resources.Load<Texture>("Textures/Cards/Player/Diamond/" + Player2CardInstance.Media);
		if (p2Texture == null)
		{
			p2Texture = GetTeamLogo(Player2CardInstance);
		}
		if (p2Texture != null)
		{
			Player2DiamondView.CardImage.material.mainTexture = p2Texture;
		}
	}

	// Gets the temp team logo as a default image
	// MUST be /Resources/
	//	because... we're dynamically loading it
	//	and mobile builds don't have direct access to the file system

	private Texture GetTeamLogo(PlayerCardInstance pci)
	{
		// A card without Card data yields null, which the caller treats as no texture. Otherwise
		// the path is the diamond folder plus "temp_" and the lowercased TeamId.
		if (pci.Card != null)
		{
			string file = "Textures/Cards/Player/Diamond/temp_" + pci.Card.TeamId.ToLower();
			return Resources.Load<Texture>(file);
		}
		return null;
	}

	// Reward for watching the intro cutscene
	protected IEnumerator ShowFirstCardReward()
	{
		// Waits a second before marking the offense-player step seen and showing the reward popup
		// focused on Player1.
		yield return new WaitForSeconds(1f);
		_tutorialTracker.MarkStepAsSeen("practice_offense_player");

		FTUERewardsData data = new FTUERewardsData();
		data.BackgroundAlpha = 0f;
		data.FocusedCardId = Player1CardInstance.Card.Id;

		DialogBackdrop.SetActive(true);

		ViewTracker<FTUERewardsData, bool> rewards = PopupManager.Instance.Display<FTUERewardsData, bool>(PopupManagerViews.FTUE_CARD_REWARDS, data);
		// One frame lets the popup build before the tutorial message is laid over it; the click
		// blocker is switched off once the message is up, and the reward view is closed only after
		// the message is dismissed.
		yield return null;

		TutorialViewData tvData = new TutorialViewData();
		tvData.AnnouncerDelay = 0.4f;
		tvData.Title = "A PLAYER JOINS THE TEAM";
		tvData.Message = "Let's see him\nwarm up!";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.YOffset = 300f;
		tvData.BackgroundAlpha = 0f;
		tvData.ShowCloseButton = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		PopupManager.Instance.ClickBlocker.gameObject.SetActive(false);
		yield return tracker.DialogCoroutine;
		rewards.View.Close();
		DialogBackdrop.SetActive(false);
	}


	/// <summary>
	/// Introduces the meter and waits to receive input.
	/// </summary>
	private IEnumerator IntroScene()
	{
		// Slide the player into the scene
		yield return TweenUtil.TweenToTransform(Player1, IntroLocationOffense, 1, 0, Ease.InOutSine);

		// Setup the meter for a big moment
		Meter.BaseSpeed = INTRO_METER_SPEED;
		// The meter is set to offense with input off and both scoring sections disabled on a black
		// background, so it shows as an empty bar the player cannot yet use.
		Meter.Init(PlayType.Offense);
		Meter.SetHitSize(0.4f, 0.2f);
		Meter.MissOnRebound = false;
		Meter.InputEnabled = false;

		Meter.NormalSection.SetEnabled(false);
		Meter.BonusSection.SetEnabled(false);
		Meter.Background.color = Color.black;

		Meter.InputEnabled = false;

		// The meter pops up and sits idle
		yield return new WaitForSeconds(ANNOUNCER_DELAY);
		// Show is yielded so the player only slides to the docked spot after the meter has
		// finished appearing.
		yield return Meter.Show();
		yield return new WaitForSeconds(0.2f);

		// Slide the guy to his spot
		yield return TweenUtil.TweenToTransform(Player1, OffenseDockedLocation, 0.25f, 0, Ease.InOutSine);

		// Pause for a bit longer
		yield return new WaitForSeconds(0.2f);
	}

	/// <summary>
	/// First drill: only the normal (two-point) section is live. The phase ends when three Score2
	/// hits have been counted and Show2PointPraiseDialog clears _inShooting2sPhase. Misses and
	/// other hits still animate but never add progress.
	/// </summary>
	private IEnumerator Shooting2s()
	{
		_inShooting2sPhase = true;
		// Target and counter are locals captured by the hit delegate and its tween callbacks
		// below, so they live as long as that delegate stays on the meter.
		int twoTarget = 3;
		int successfulTwos = 0;

		Meter.BaseSpeed = TWOS_METER_SPEED;
		Meter.NormalSection.SetEnabled(true);
		Meter.BonusSection.SetEnabled(false);

		Meter.NormalSection.Image.color = Color.black;
		Meter.Background.color = _originalMeterBgColor;

		Meter.Selector.gameObject.SetActive(true);
		PointLabelOverlays.SetActive(true);

		Color twoPointLabelColor = TwoPointLabelLeft.color;
		twoPointLabelColor.a = 0.5f;
		// Both two-point labels pulse toward half alpha forever; nothing in this phase stops these
		// tweens, the labels are only deactivated in the praise dialog.
		DOTween.To(() => TwoPointLabelLeft.color, x => TwoPointLabelLeft.color = x, twoPointLabelColor, 0.4f).SetLoops(-1, LoopType.Yoyo);
		DOTween.To(() => TwoPointLabelRight.color, x => TwoPointLabelRight.color = x, twoPointLabelColor, 0.4f).SetLoops(-1, LoopType.Yoyo);

		yield return new WaitForSeconds(0.3f);

		TutorialBackdrop.SetActive(true);

		TutorialViewData tvData = new TutorialViewData();
		tvData.Title = "SHOOTING DRILLS";
		tvData.Message = "Warm up by hitting\n<color=#A31613>dark red</color>\n2-point zones.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0f;
		tvData.ShowCloseButton = true;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.YOffset = TOP_TUTE_DIALOG_Y - 320f;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;

		TutorialBackdrop.SetActive(false);
		PointLabelOverlays.SetActive(false);

		FreeShootingUI.SetActive(true);

		// Text blinking
		DOTween.To(() => TwoPointText.color, x => TwoPointText.color = x, new Color(1f, 1f, 1f, 0.5f), 0.4f).SetLoops(-1, LoopType.Yoyo);

		Color original2PointProgressColor = TwoPointProgressMeter.color;
		// Each hit animates a shot; a Score2 below target raises the progress bar. Example: the
		// second of three counted Score2 hits sets fill to 2/3 ≈ 0.667, eased in over 0.4 s after
		// a 0.3 s delay. The completion check sits in OnComplete, so the praise dialog opens only
		// after the bar visibly fills.
		Meter.SetHitDelegate(
			delegate (MeterHit hit, int shotsLeft)
			{
				AnimateShot(hit, PlayType.Offense);

				// The successfulTwos < twoTarget test caps the count at three, so further Score2
				// hits while the praise is pending change nothing.
				if (hit == MeterHit.Score2 && successfulTwos < twoTarget)
				{
					successfulTwos++;
					float newFillAmount = (float)successfulTwos / (float)twoTarget;
					
					DOTween.To(() => TwoPointProgressMeter.fillAmount, (x) => TwoPointProgressMeter.fillAmount = x, newFillAmount, 0.4f)
						.SetEase(Ease.OutExpo)
						.SetDelay(0.3f)
						.OnComplete(() =>
						{
							// Every completion after the count reaches three can land here;
							// _seen2PointPraise in the dialog keeps only the first from running
							// it.
							if (successfulTwos >= twoTarget)
							{
								StartCoroutine(Show2PointPraiseDialog());
							}

							// Flashes the swatch and bar white and fades them back to the colour
							// captured before the delegate was set.
							TwoPointSwatch.color = Color.white;
							DOTween.To(() => TwoPointSwatch.color, (x) => TwoPointSwatch.color = x, original2PointProgressColor, 1.1f)
								.SetEase(Ease.OutExpo);
							TwoPointProgressMeter.color = Color.white;
							DOTween.To(() => TwoPointProgressMeter.color, (x) => TwoPointProgressMeter.color = x, original2PointProgressColor, 1.1f)
								.SetEase(Ease.Linear);
						});
				}
			});
		ShowBottomCallToAction(true);
		Meter.InputEnabled = true;
		Meter.StartMeter();
		// Polled once per frame until Show2PointPraiseDialog clears the flag after its message
		// closes.
		while (_inShooting2sPhase)
		{
			yield return null;
		}

		ShowBottomCallToAction(false);

		yield return new WaitForSeconds(0.4f);
	}

	private IEnumerator Show2PointPraiseDialog()
	{
		// Guard against the praise being started again by a later tween completion.
		if (_seen2PointPraise)
		{
			yield break;
		}

		_seen2PointPraise = true;
		Meter.Selector.gameObject.SetActive(false);
		Meter.InputEnabled = false;
		// Preloads the three-point speed so the meter runs at that speed when Shooting3s starts
		// it.
		Meter.BaseSpeed = THREES_METER_SPEED;

		TwoPointSwatch.gameObject.SetActive(false);
		TwoPointText.gameObject.SetActive(false);

		// Check it off
		TwoPointCheckmark.SetActive(true);
		// Four yoyo loops grow the checkmark to 2.5 and back twice, ending at its starting scale;
		// the scale is also forced to one after the dialog.
		TwoPointCheckmark.transform.DOScale(2.5f, 0.4f).SetId("DOTween_Practice_Check1_bounce").SetLoops(4, LoopType.Yoyo);

		// Hide things
		TwoPointLabelLeft.gameObject.SetActive(false);
		TwoPointLabelRight.gameObject.SetActive(false);

		Meter.InputEnabled = false;
		ShowBottomCallToAction(false);

		yield return new WaitForSeconds(0.3f);

		_tutorialTracker.MarkStepAsSeen("practice_finished_2_pointers");
		TutorialBackdrop.SetActive(true);
		TutorialViewData tvData = new TutorialViewData();
		tvData.Title = "NICE SHOOTING OUT THERE";
		tvData.Message = "Way to focus.\nGreat start.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = 350f;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;
		// Input and the call to action are switched back on before the phase flag clears.
		TwoPointCheckmark.transform.localScale = Vector3.one;

		Meter.InputEnabled = true;
		ShowBottomCallToAction(true);
		// Releases the wait loop in Shooting2s.
		_inShooting2sPhase = false;
	}

	private IEnumerator Shooting3s()
	{
		_inShooting3sPhase = true;

		// Show the meter
		ThreePointProgressCover.gameObject.SetActive(false);
		FreeShootingUI.SetActive(true);

		Meter.InputEnabled = false;
		Meter.Background.color = Color.black;

		Meter.NormalSection.SetEnabled(false);
		Meter.BonusSection.SetEnabled(true);

		// Same pattern as the two-point drill but on the bonus section: two Score3 hits fill the
		// bar, 1/2 = 0.5 then 1.0, and the fill's completion starts Show3PointPraiseDialog.
		int threeTarget = 2;
		int successfulThrees = 0;

		TutorialViewData tvData = new TutorialViewData();
		tvData.Title = "SINKING THREES";
		tvData.Message = "Practice 3-pointers\nby hitting the\n<color=#FF0000>lighter red</color> zone.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = 350f;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;

		TutorialBackdrop.SetActive(false);
		PointLabelOverlays.SetActive(false);
		ThreePointLabel.gameObject.SetActive(false);

		// Text blinking
		DOTween.To(() => ThreePointText.color, x => ThreePointText.color = x, new Color(1f, 1f, 1f, 0.5f), 0.4f).SetLoops(-1, LoopType.Yoyo);

		Color original3PointProgressColor = ThreePointProgressMeter.color;
		Meter.SetHitDelegate(
			delegate (MeterHit hit, int shotsLeft)
			{
				AnimateShot(hit, PlayType.Offense);

				// Only Score3 counts, and only while below target, so a Score2 or a third Score3
				// leaves the bar unchanged.
				if (hit == MeterHit.Score3 && successfulThrees < threeTarget)
				{
					successfulThrees++;
					float newFillAmount = (float)successfulThrees / (float)threeTarget;
					DOTween.To(() => ThreePointProgressMeter.fillAmount, (x) => ThreePointProgressMeter.fillAmount = x, newFillAmount, 0.4f)
						.SetEase(Ease.OutExpo)
						.SetDelay(0.3f)
						.OnComplete(() =>
						{
							if (successfulThrees >= threeTarget)
							{
								StartCoroutine(Show3PointPraiseDialog());
							}

							ThreePointSwatch.color = Color.white;
							DOTween.To(() => ThreePointSwatch.color, (x) => ThreePointSwatch.color = x, original3PointProgressColor, 1.1f)
								.SetEase(Ease.OutExpo);
							ThreePointProgressMeter.color = Color.white;
							DOTween.To(() => ThreePointProgressMeter.color, (x) => ThreePointProgressMeter.color = x, original3PointProgressColor, 1.1f)
								.SetEase(Ease.OutExpo);
						});
				}
			});
		ShowBottomCallToAction(true);
		Meter.Selector.gameObject.SetActive(true);
		Meter.StartMeter();
		Meter.InputEnabled = true;
		// Ends when Show3PointPraiseDialog clears _inShooting3sPhase after its message is
		// dismissed.
		while (_inShooting3sPhase)
		{
			yield return null;
		}
		ShowBottomCallToAction(false);
	}

	private IEnumerator Show3PointPraiseDialog()
	{
		// Same guard as the two-point praise: only the first completion that reaches the target
		// shows the dialog.
		if (_seen3PointPraise)
		{
			yield break;
		}

		_seen3PointPraise = true;
		Meter.InputEnabled = false;
		ShowBottomCallToAction(false);

		ThreePointSwatch.gameObject.SetActive(false);
		ThreePointText.gameObject.SetActive(false);

		// Check it off
		ThreePointCheckmark.SetActive(true);
		ThreePointCheckmark.SetActive(true);
		ThreePointCheckmark.transform.DOScale(2.5f, 0.4f).SetId("DOTween_Practice_Check2_bounce").SetLoops(4, LoopType.Yoyo);

		// Base speed zero and the selector hidden leave the meter idle while the praise message is
		// up.
		Meter.BaseSpeed = 0;
		Meter.Selector.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.3f);

		_tutorialTracker.MarkStepAsSeen("practice_finished_3_pointers");

		TutorialBackdrop.SetActive(true);
		TutorialViewData tvData = new TutorialViewData();
		tvData.Title = "GREAT 3-POINT SHOOTING";
		tvData.Message = "Nice shooting from downtown!";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = 350f;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;
		TutorialBackdrop.SetActive(false);

		_inShooting3sPhase = false;
	}



	/// <summary>
	/// Pressured shooting has two stages. First it explains the Offense stat with bouncing shot
	/// dots, then lets the meter run with input off until a Miss arrives, which triggers the edge
	/// warning. After that the player shoots Offense times and must make Math.Min(Offense, 2)
	/// shots; fewer restarts the round through TryPressuredAgainDialog, enough ends the phase
	/// through PressuredPraiseDialog.
	/// </summary>
	private IEnumerator PressuredShooting()
	{
		_inPressuredShootingPhase = true;

		ShowBottomCallToAction(false);

		FreeShootingUI.SetActive(false);

		// Held still while the Offense value and shot dots are introduced.
		Meter.BaseSpeed = 0;

		Player1DiamondViewOffTab.SetActive(true);
		Player1DiamondView.Offense.text = Player1CardInstance.Offense.ToString();
		Player1DiamondView.Offense.gameObject.SetActive(true);

		// Passes the Offense stat, the same count the dot loops below use to decide how many dots
		// to animate.
		Meter.StartMeter(Player1CardInstance.Offense);

		Vector3 originalOffValueScale = Player1DiamondView.Offense.gameObject.transform.localScale;
		// Earlier tweens on these transforms are killed before the new bounces are added so they
		// do not stack.
		Player1DiamondView.Offense.gameObject.transform.DOKill();
		Meter.ShotCounter.gameObject.transform.DOKill();
		Meter.Selector.gameObject.SetActive(false);
		Meter.NormalSection.SetEnabled(false);
		Meter.BonusSection.SetEnabled(false);
		yield return new WaitForSeconds(0.2f);

		// Set the shot dots spinning
		int shotDotIndex = 0;
		// Bounces one dot per point of Offense; the break stops early when the counter has more
		// children than the stat. Each tween gets its own id suffixed with the dot index.
		foreach (Transform dot in Meter.ShotCounter.transform)
		{
			if (shotDotIndex >= Player1CardInstance.Offense)
			{
				break;
			}
			ShotCounterItem sci = dot.GetComponent<ShotCounterItem>();
			sci.transform.DOScale(1.7f, COUNT_BOUNCE_DURATION).SetId("DOTween_Practice_Dot_bounce" + shotDotIndex).SetLoops(-1, LoopType.Yoyo);
			shotDotIndex++;
		}
		Player1DiamondView.Offense.gameObject.transform.DOScale(1.4f, COUNT_BOUNCE_DURATION).SetId("DOTween_Practice_Off_bounce").SetLoops(-1, LoopType.Yoyo);

		yield return new WaitForSeconds(0.5f);

		TutorialViewData tvData = new TutorialViewData();

		tvData.Title = "REMEMBER, EVERY SHOT COUNTS";
		tvData.Message = "Your player's Offense stat is <color=#FF0000>" + Player1CardInstance.Offense.ToString() + "</color>. Your <color=#FF0000>chances</color> to shoot.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = MIDDLE_TUTE_DIALOG_DEFENSE_Y;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;

		// After the message, every bounce is killed and each scale restored to its value before
		// the bounce, dots to one.
		Player1DiamondView.Offense.gameObject.transform.DOKill();
		Player1DiamondView.Offense.gameObject.transform.localScale = originalOffValueScale;

		Meter.ShotCounter.gameObject.transform.DOKill();
		shotDotIndex = 0;
		foreach (Transform dot in Meter.ShotCounter.transform)
		{
			if (shotDotIndex >= Player1CardInstance.Offense)
			{
				break;
			}
			ShotCounterItem sci = dot.GetComponent<ShotCounterItem>();
			sci.transform.DOKill();
			sci.transform.localScale = Vector3.one;
			shotDotIndex++;
		}
		Meter.NormalSection.Transform.gameObject.SetActive(false);
		Meter.BonusSection.Transform.gameObject.SetActive(false);
		Meter.Background.color = _originalMeterBgColor;

		ShowBottomCallToAction(false);

		Meter.Selector.gameObject.SetActive(true);
		Meter.NormalSection.SetEnabled(true);
		Meter.BonusSection.SetEnabled(true);

		Meter.InputEnabled = false;
		// Input stays off here: the meter runs at intro speed on its own so the selector reaches
		// an edge, which the meter reports as a Miss.
		Meter.MissOnRebound = true;

		Meter.BaseSpeed = INTRO_METER_SPEED;
		// The first Miss stops the meter and detaches the delegate so only one edge warning is
		// started; the two wait loops below need both the stop and the dialog's completion.
		Meter.SetHitDelegate((hit, shotsLeft) =>
		{
				// In tutorial the shooting hand respects edges
				if (hit == MeterHit.Miss)
				{
					Meter.IsRunning = false;
					Meter.SetHitDelegate(null);
					StartCoroutine(EdgeWarningDialog());
				}
		});

		// Waits for the delegate to stop the meter, then separately for the edge warning dialog to
		// be dismissed.
		while (Meter.IsRunning)
		{
			yield return null;
		}

		while (!_seenEdgeWarning)
		{
			yield return null;
		}

		Meter.Selector.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		Meter.BaseSpeed = 0;
		Meter.NormalSection.SetEnabled(true);
		Meter.BonusSection.SetEnabled(true);

		Meter.ShotCounter.gameObject.transform.DOKill();

		tvData = new TutorialViewData();
		tvData.Title = "MORE PRACTICE SHOTS";
		tvData.Message = "Try to avoid the edges. Sink at least <color=#FF0000>two shots</color>.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0.1f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = MIDDLE_TUTE_DIALOG_Y;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;

		// Get the hits
		int shotTarget = Math.Min(Player1CardInstance.Offense, 2);
		// The required makes are capped at two: Offense 5 needs 2, Offense 1 needs 1. Each hit
		// animates a shot and resolves the next shot dot with a matching outcome; other hit kinds
		// resolve nothing.
		Meter.SetHitDelegate((hit, shotsLeft) =>
		{
			AnimateShot(hit, PlayType.Offense);

			switch (hit)
			{
				case MeterHit.Score2:
					{
						Meter.ShotCounter.ResolveNextShot(ShotCounterItem.Outcome.Score2);
					}
					break;
				case MeterHit.Score3:
					{
						Meter.ShotCounter.ResolveNextShot(ShotCounterItem.Outcome.Score3);
					}
					break;
				case MeterHit.Miss:
					{
						Meter.ShotCounter.ResolveNextShot(ShotCounterItem.Outcome.Miss);
					}
					break;
			}

			if (shotsLeft == 0)
			{
				// On the last shot, fewer makes than the target restarts the round; otherwise the
				// praise dialog gets hitAll = true only when Meter.Hits reached the full Offense
				// value, for example 4 of 4.
				if (Meter.Hits < shotTarget)
				{
					StartCoroutine(TryPressuredAgainDialog());
				}
				else
				{
					StartCoroutine(PressuredPraiseDialog(Meter.Hits >= Player1CardInstance.Offense));
				}
			}
		});

		Meter.InputEnabled = true;
		Meter.BaseSpeed = PRESSURE_METER_SPEED;
		// Restarts the meter with Offense shots at pressure speed; IsRunning is then set
		// explicitly because the demonstration stage left it false.
		Meter.StartMeter(Player1CardInstance.Offense);

		Meter.Selector.gameObject.SetActive(true);
		Meter.IsRunning = true;

		ShowBottomCallToAction(true);

		// Cleared by PressuredPraiseDialog after its message; TryPressuredAgainDialog keeps the
		// phase running.
		while (_inPressuredShootingPhase)
		{
			yield return null;
		}

		ShowBottomCallToAction(false);

		// Hide is not yielded, so SwitchToDefense begins while the meter is still hiding.
		Meter.Hide();
	}

	/// <summary>
	/// Runs only once per scene; the flag is never cleared. It highlights the first shot dot's Miss
	/// marker with a looping bounce and spawns meter sparks until the message is closed, then sets
	/// _seenEdgeWarning so PressuredShooting can continue.
	/// </summary>
	private IEnumerator EdgeWarningDialog()
	{
		if (_showEdgeWarning)
		{
			yield break;
		}
		_showEdgeWarning = true;
		Meter.SetHitDelegate(null);

		// Assumes the shot counter has at least one item; item 0 is the slot the first shot would
		// fill.
		GameObject missObject = Meter.ShotCounter.GetItems()[0].Miss.gameObject;
		missObject.SetActive(true);
		missObject.transform.DOScale(3f, 0.6f).SetId("DOTween_Miss_bounce").SetLoops(-1, LoopType.Yoyo);

		TutorialBackdrop.SetActive(true);
		TutorialViewData tvData = new TutorialViewData();
		tvData.Title = "SHOOT BEFORE HITTING AN EDGE";
		tvData.Message = "Hitting the meter's edge is a <color=#FF0000>miss</color>.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0.1f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = MIDDLE_TUTE_DIALOG_Y;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		// Started by name so the StopCoroutine(string) call after the dialog can stop it.
		StartCoroutine("LoopEdgeSparks");
		yield return tracker.DialogCoroutine;

		TutorialBackdrop.SetActive(false);
		missObject.gameObject.SetActive(false);
		DOTween.Kill("DOTween_Miss_bounce");
		StopCoroutine("LoopEdgeSparks");

		_seenEdgeWarning = true;
	}

	private IEnumerator LoopEdgeSparks()
	{
		// _showEdgeWarning stays true after the dialog, so this loop is ended only by
		// StopCoroutine in EdgeWarningDialog, spawning one spark every 0.4 seconds until then.
		while (_showEdgeWarning)
		{

			GameObject fxMeterSpark = ObjMgr.Instance.InstantiateFromResources("Prefabs/VFX/FX_MeterSpark");
			fxMeterSpark.transform.SetTransformData(new TransformData(Meter.HitEffectLocator));
			yield return new WaitForSeconds(0.4f);
		}
	}

	private IEnumerator TryPressuredAgainDialog()
	{
		// Recomputes the same target the hit delegate uses, only to word the message: 2 gives "TWO
		// shots", 1 gives "ONE Shot".
		int shotTarget = Math.Min(Player1CardInstance.Offense, 2);
		string shotTargetText = shotTarget >= 2 ? "TWO" : "ONE";
		Meter.IsRunning = false;
		Meter.InputEnabled = false;
		Meter.Selector.gameObject.SetActive(false);
		ShowBottomCallToAction(false);

		TutorialViewData tvData = new TutorialViewData();
		tvData.Title = "IMPROVE YOUR SHOT ACCURACY";
		tvData.Message = "Try again until you make at least\n<color=#FF0000>" + shotTargetText + " " + (shotTarget <= 1 ? "Shot" : "shots") + "</color>.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0.1f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = MIDDLE_TUTE_DIALOG_Y;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;
		yield return new WaitForSeconds(0.4f);

		// Show the meter again
		Meter.InputEnabled = true;
		Meter.Selector.gameObject.SetActive(true);
		// Restarting with the full Offense count resets the round; the hit delegate set by
		// PressuredShooting is still attached and judges the new round.
		Meter.StartMeter(Player1CardInstance.Offense);
	}

	/// <summary>
	/// Guarded so only the first last-shot success shows praise. It detaches the hit delegate so no
	/// more shots are counted, stops and hides the meter, and after the message clears
	/// _inPressuredShootingPhase.
	/// </summary>
	private IEnumerator PressuredPraiseDialog(bool hitAll)
	{
		if (_seenPressuredPraise)
		{
			yield break;
		}
		_seenPressuredPraise = true;
		Meter.IsRunning = false;
		Meter.InputEnabled = false;
		Meter.SetHitDelegate(null);

		ShowBottomCallToAction(false);

		Meter.Selector.gameObject.SetActive(false);
		Meter.NormalSection.SetEnabled(false);
		Meter.BonusSection.SetEnabled(false);
		Meter.Background.color = Color.black;

		TutorialViewData tvData = new TutorialViewData();
		// Example: hitAll true gives "GREAT JOB ON OFFENSE!", false gives "GOOD JOB ON OFFENSE".
		tvData.Title = (hitAll ? "GREAT" : "GOOD") + " JOB ON OFFENSE" + (hitAll ? "!" : string.Empty);
		tvData.Message = "Now let's stretch your legs on defense.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0.1f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = MIDDLE_TUTE_DIALOG_Y;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;

		Meter.IsRunning = false;
		Meter.InputEnabled = false;
		_inPressuredShootingPhase = false;
		ShowBottomCallToAction(false);
	}

	/// <summary>
	/// The camera tween is not yielded, so it runs alongside the player's one-second slide to the
	/// defense intro spot.
	/// </summary>
	private IEnumerator SwitchToDefense()
	{
		// Transition to the defense
		yield return new WaitForSeconds(0.4f);

		Player2DiamondViewOffTab.gameObject.SetActive(false);
		Player2DiamondViewDefTab.gameObject.SetActive(false);
		Player1DiamondViewOffTab.gameObject.SetActive(false);
		Player1DiamondView.Offense.gameObject.SetActive(false);

		TweenUtil.TweenToTransform(Camera, DefenseCameraLocation, 1, 0, Ease.InOutSine);

		yield return TweenUtil.TweenToTransform(Player1, IntroLocationDefense, 1, 0, Ease.InOutSine);

		Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.SNEAKERS3);

		// Setup the meter for a little tougher play
		Meter.Init(PlayType.Defense);
		// A narrow hit size with the second value zero, and every section disabled, so the meter
		// is laid out for defense but shows nothing to hit yet.
		Meter.SetHitSize(0.1f, 0);
		Meter.MissOnRebound = false;

		Meter.Selector.gameObject.SetActive(false);
		Meter.NormalSection.SetEnabled(false);
		Meter.BonusSection.SetEnabled(false);
		Meter.InputEnabled = false;
		Meter.SetHitDelegate(null);

		Meter.ShotCounter.gameObject.transform.DOKill();

		// Starts with Defense shots so the counter matches the stat, then marks the meter not
		// running so it waits for DoDefense.
		Meter.StartMeter(Player1CardInstance.Defense);
		Meter.IsRunning = false;
	}

	/// <summary>
	/// Same flow as ShowFirstCardReward but focused on Player2 and without the initial one-second
	/// wait.
	/// </summary>
	private IEnumerator ShowSecondCardReward()
	{
		_tutorialTracker.MarkStepAsSeen("practice_defense_player");

		FTUERewardsData data = new FTUERewardsData();
		data.BackgroundAlpha = 0f;
		data.FocusedCardId = Player2CardInstance.Card.Id;

		DialogBackdrop.SetActive(true);

		ViewTracker<FTUERewardsData, bool> rewards = PopupManager.Instance.Display<FTUERewardsData, bool>(PopupManagerViews.FTUE_CARD_REWARDS, data);
		yield return null;

		TutorialViewData tvData = new TutorialViewData();
		tvData.AnnouncerDelay = 0.4f;
		tvData.Title = "YOU EARNED A PLAYER!";
		tvData.Message = "He'll help you\npractice defense.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.YOffset = 300f;
		tvData.BackgroundAlpha = 0f;
		tvData.ShowCloseButton = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		PopupManager.Instance.ClickBlocker.gameObject.SetActive(false);
		yield return tracker.DialogCoroutine;
		rewards.View.Close();
		DialogBackdrop.SetActive(false);
	}

	/// <summary>
	/// Defense drill: the player gets Defense attempts to block. Each hit is recorded and resolves
	/// a shot dot as Blocked or Miss. At zero shots left, no blocks at all clears the record and
	/// restarts; any block ends the phase. The recorded hits are then replayed as animations and a
	/// closing message graded on blocks.
	/// </summary>
	private IEnumerator DoDefense()
	{
		_inDefensePhase = true;

		yield return new WaitForSeconds(ANNOUNCER_DELAY);

		Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.SNEAKERS5);

		yield return Meter.Show();

		yield return TweenUtil.TweenToTransform(Player1, DefenseDockedLocation, 0.25f, 0, Ease.InOutSine);

		yield return TweenUtil.TweenToTransform(Player2, Player2LocationDefense, 1, 0, Ease.InOutSine);
		// Parenting to the spot keeps Player2 there when the spot itself moves.
		Player2.parent = Player2LocationDefense;

		// Same bouncing-dot highlight as the pressured phase, here counting up to the Defense
		// stat.
		int shotDotIndex = 0;
		foreach (Transform dot in Meter.ShotCounter.transform)
		{
			if (shotDotIndex >= Player1CardInstance.Defense)
			{
				break;
			}
			ShotCounterItem sci = dot.GetComponent<ShotCounterItem>();
			sci.transform.DOScale(1.7f, COUNT_BOUNCE_DURATION).SetId("DOTween_Practice_Dot_bounce" + shotDotIndex).SetLoops(-1, LoopType.Yoyo);
			shotDotIndex++;
		}

		Vector3 originalDefValueScale = Player1DiamondView.Defense.gameObject.transform.localScale;
		Player1DiamondView.Defense.gameObject.transform.DOScale(1.4f, COUNT_BOUNCE_DURATION).SetId("DOTween_Practice_Def_bounce").SetLoops(-1, LoopType.Yoyo);

		Player1DiamondViewDefTab.gameObject.SetActive(true);
		Player1DiamondView.Defense.text = Player1CardInstance.Defense.ToString();
		Player1DiamondView.Defense.gameObject.SetActive(true);

		TutorialViewData tvData = new TutorialViewData();

		tvData.Title = "DEFEND YOUR BASKET";
		tvData.Message = "Your player's Defense stat is <color=#0000FF>" + Player1CardInstance.Defense.ToString() + "</color>. Your <color=#0000FF>chances</color> to stop your opponent.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0.1f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = MIDDLE_TUTE_DIALOG_DEFENSE_Y;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;

		// Kills the bounces and restores the Defense label's scale from before the bounce and each
		// dot's to one.
		Player1DiamondView.Defense.gameObject.transform.DOKill();
		Player1DiamondView.Defense.gameObject.transform.localScale = originalDefValueScale;

		shotDotIndex = 0;
		foreach (Transform dot in Meter.ShotCounter.transform)
		{
			if (shotDotIndex >= Player1CardInstance.Defense)
			{
				break;
			}
			ShotCounterItem sci = dot.GetComponent<ShotCounterItem>();
			sci.transform.DOKill();
			sci.transform.localScale = Vector3.one;
			shotDotIndex++;
		}

		yield return new WaitForSeconds(0.25f);

		Meter.NormalSection.SetEnabled(true);
		Meter.BonusSection.SetEnabled(true);

		// Place a little dialog
		_tutorialTracker.MarkStepAsSeen("practice_seen_defend_basket");
		TutorialBackdrop.SetActive(true);
		tvData = new TutorialViewData();
		tvData.Title = "DEFEND YOUR BASKET";
		tvData.Message = "Stop your opponent\nby hitting the\n<color=#0000FF>blue zone</color>.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0.1f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = MIDDLE_TUTE_DIALOG_DEFENSE_Y;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;
		
		TutorialBackdrop.SetActive(false);

		yield return new WaitForSeconds(0.4f);

		ShowBottomCallToAction(true);

		// Collected by the hit delegate so the shot animations can be played back one by one after
		// the drill ends.
		List<MeterHit> hits = new List<MeterHit>();

		Meter.SetHitDelegate(
			delegate (MeterHit hit, int shotsLeft)
			{
				// Once EndPractice has run, later hits are ignored.
				if (_practiceComplete)
				{
					return;
				}
				hits.Add(hit);

				switch (hit)
				{
					case MeterHit.Blocked:
						Meter.ShotCounter.ResolveNextShot(ShotCounterItem.Outcome.Blocked);
						break;
					default:
						Meter.ShotCounter.ResolveNextShot(ShotCounterItem.Outcome.Miss);
						break;
				}

				// All shots are done
				if (shotsLeft == 0)
				{
					// Missed all defense slots
					if (Meter.Hits == 0)
					{
						Meter.IsRunning = false;
						Meter.InputEnabled = false;
						// Clearing the list on a full miss means the replay after the phase only
						// shows the attempt that got at least one block.
						hits.Clear();
						StartCoroutine(TryDefenseAgainDialog());
					}
					else
					{
						// Releases the wait loop below; the meter is stopped there rather than
						// here.
						_inDefensePhase = false;
					}
				}
			});

		Meter.InputEnabled = true;
		Meter.MissOnRebound = true;
		Meter.IsRunning = true;
		Meter.BaseSpeed = DEFENSE_METER_SPEED;
		Meter.StartMeter(Player1CardInstance.Defense);
		
		Meter.Selector.gameObject.SetActive(true);

		while (_inDefensePhase)
		{
			yield return null;
		}

		Meter.InputEnabled = false;
		Meter.IsRunning = false;
		Meter.Selector.gameObject.SetActive(false);
		Meter.SetHitDelegate(null);
		ShowBottomCallToAction(false);

		// Slide the guy back to his workstation
		yield return TweenUtil.TweenToTransform(Player1, IntroLocationDefense, 1, 0, Ease.InOutSine);
		// Parenting keeps Player1 at the intro spot during the replay.
		Player1.parent = IntroLocationDefense;

		// Play out animations here
		foreach (MeterHit hit in hits)
		{
			// Replays each recorded hit 0.75 seconds apart: a Blocked plays the block animation,
			// anything else plays a score.
			AnimateShot(hit, PlayType.Defense);
			yield return new WaitForSeconds(0.75f);
		}

		yield return new WaitForSeconds(1.0f);

		// Defense is done!

		tvData = new TutorialViewData();
		// Example: Defense 3 with 3 blocks gives "EXCELLENT DEFENSE!", with 2 gives "SOLID
		// DEFENSE".
		bool stoppedAllShots = Meter.Hits >= Player1CardInstance.Defense;
		tvData.Title = (stoppedAllShots ? "EXCELLENT" : "SOLID") + " DEFENSE" + (stoppedAllShots ? "!" : string.Empty);
		tvData.Message = "You're warmed up and ready to play.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0.7f;
		tvData.ShowCloseButton = true;
		tvData.YOffset = 650f;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;
	}

	/// <summary>
	/// Shown after a round with no blocks; after the message it restarts the meter with the full
	/// Defense count, and DoDefense's delegate judges the new round.
	/// </summary>
	private IEnumerator TryDefenseAgainDialog()
	{
		Meter.Selector.gameObject.SetActive(false);

		TutorialViewData tvData = new TutorialViewData();
		tvData.Title = "STRENGTHEN YOUR DEFENSE";
		tvData.Message = "Try to stop your opponent at least once.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.BackgroundAlpha = 0;
		tvData.ShowCloseButton = true;
		tvData.YOffset = MIDDLE_TUTE_DIALOG_Y;
		tvData.AnnouncerDelay = ANNOUNCER_DELAY;
		tvData.AllowClickThroughs = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		yield return tracker.DialogCoroutine;

		Meter.InputEnabled = true;
		Meter.Selector.gameObject.SetActive(true);
		
		Meter.StartMeter(Player1CardInstance.Defense);
	}

	/// <summary>
	/// Informs the engine that the tutorial is over,
	/// and transitions away.
	/// </summary>
	private IEnumerator EndPractice()
	{
		// Set first so DoDefense's hit delegate ignores input from here on.
		_practiceComplete = true;
		_tutorialTracker.MarkStepAsSeen("practice");

		// If we haven't finished the tutorial, then we need to move forward
		ITutorialTracker tuts = Registry.Find<ITutorialTracker>();
		// On a first run the next scene is the deck manager; when the tutorial was already
		// complete it returns to the main menu.
		if (!tuts.HasCompletedTutorial())
		{
			// The tutorial was in progress, so we must
			// have come here first for the practice stage
			SceneTransition.LoadScene("DeckManager",
				string.Empty,
				true, true);
		}
		else
		{
			// The tutorial was already complete, so return
			// to the main menu
			SceneTransition.LoadScene("MainMenu",
				string.Empty,
				true, false);
		}

		yield break;
	}

	#endregion


	#region Public Methods

	/// <summary>
	/// Sets the prompt text from the defense flag, so callers during defense must set
	/// _inDefensePhase first. Shown sits at y 0, hidden at y -60, either eased over 0.7 s or
	/// snapped when animate is false. Showing restarts the white-to-grey pulse, killing the
	/// previous one by id so pulses do not stack.
	/// </summary>
	public void ShowBottomCallToAction(bool value, bool animate = true)
	{
		if (this._inDefensePhase)
		{
			BottomCallToAction.text = "TAP ANYWHERE TO BLOCK";
		}
		else
		{
			BottomCallToAction.text = "TAP ANYWHERE TO SHOOT";
		}

		float y = value ? 0 : -60;

		RectTransform bottomCallToActionRt = BottomCallToActionUI.GetComponent<RectTransform>();
		if (animate)
		{
			DOTween.To(() => bottomCallToActionRt.anchoredPosition, x => bottomCallToActionRt.anchoredPosition = x, new Vector2(bottomCallToActionRt.anchoredPosition.x, y), 0.7f).SetEase(Ease.OutExpo);
		}
		else
		{
			bottomCallToActionRt.anchoredPosition = new Vector2(bottomCallToActionRt.anchoredPosition.x, y);
		}

		if (value)
		{
			BottomCallToAction.color = Color.white;
			DOTween.Kill("DOTween_CTAText");
			BottomCallToAction.color = Color.white;
			DOTween.To(() => BottomCallToAction.color, x => BottomCallToAction.color = x, new Color(0.5f, 0.5f, 0.5f, 1f), 0.8f).SetLoops(-1, LoopType.Yoyo).SetId("DOTween_CTAText");
		}
		else
		{
			BottomCallToAction.DOKill();
		}
	}

	/// <summary>
	/// Offense spawns a ShotRig at the offense hoop, turned to follow where the meter was hit:
	/// DeltaAngle folds LastHitRotation into -180..180 and the rig is yawed by -0.75 times that.
	/// Example: 350 degrees folds to -10, giving a 7.5-degree yaw. Defense uses the shared
	/// BallAnimations, blocking on Blocked and scoring otherwise.
	/// </summary>
	protected void AnimateShot(MeterHit hit, PlayType type)
	{
		if (type == PlayType.Offense)
		{
			ShotRig rig = ObjMgr.Instance.Instantiate<ShotRig>(ShotRigPrefab, null, OffenseHoop.position);
			float meterAngle = Mathf.DeltaAngle(0, Meter.LastHitRotation);
			rig.transform.localEulerAngles = Vector3.up * -meterAngle * 0.75f;
			if (hit == MeterHit.Miss)
			{
				rig.ShootAndMiss();
			}
			else
			{
				rig.ShootAndScore();
			}
		}
		else
		{
			Animations.PlayType = PlayType.Defense;
			if (hit == MeterHit.Blocked)
			{
				Animations.ShootBlocked();
			}
			else
			{
				Animations.ShootAndScore();
			}
		}
	}

	/// <summary>
	/// The offense hoop outside the defense drill, the defense hoop while _inDefensePhase is set.
	/// </summary>
	public Transform ActiveGoal
	{
		get
		{
			return !_inDefensePhase ? OffenseHoop : DefenseHoop;
		}
	}

	/// <summary>
	/// Shows the end rewards: the focused card is the first owned card not in deck 0, the same rule
	/// SetupPlayerImages uses, and the secondary cards are every offense action card owned. If
	/// every owned card is in the deck, FocusedCardId is left unset.
	/// </summary>
	protected IEnumerator ShowWarmupRewards()
	{
		FTUERewardsData warmupData = new FTUERewardsData();
		PlayerCardInstance focusPlayer = null;
		PlayerCardDeck deck = _deckService.GetPlayerCardDecks()[0];
		foreach (PlayerCardInstance player in _deckService.GetPlayerCardInstances())
		{
			if (deck.Items.FirstOrDefault(x => x.Id == player.Id) == null)
			{
				focusPlayer = player;
				break;
			}
		}
		if (focusPlayer != null)
		{
			warmupData.FocusedCardId = focusPlayer.Card.Id;
		}
		ActionCardInstance[] actions = _deckService.GetActionCardInstances();
		List<string> actionIds = new List<string>();
		foreach (ActionCardInstance action in actions)
		{
			if (action.PlayType == PlayType.Offense)
			{
				actionIds.Add(action.Card.Id);
			}
		}
		warmupData.SecondaryCardIds = actionIds;
		warmupData.BackgroundAlpha = 0;
		DialogBackdrop.SetActive(true);

		ViewTracker<FTUERewardsData, bool> rewards = PopupManager.Instance.Display<FTUERewardsData, bool>(PopupManagerViews.FTUE_CARD_REWARDS, warmupData);
		yield return null;
		_tutorialTracker.MarkStepAsSeen("practice_reward");

		TutorialViewData tvData = new TutorialViewData();
		tvData.AnnouncerDelay = 0.4f;
		tvData.Title = "YOUR WARM-UP REWARDS";
		// The count in the message is the number of offense action ids passed to the popup, for
		// example "And 3 Action cards."
		tvData.Message = "A new player card.\nAnd " + actionIds.Count().ToString() + " Action cards.";
		tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
		tvData.YOffset = 20f;
		tvData.BackgroundAlpha = 0f;
		tvData.ShowCloseButton = true;

		ViewTracker<TutorialViewData, bool> tracker = TutorialManager.ShowMessage(tvData);
		PopupManager.Instance.ClickBlocker.gameObject.SetActive(false);
		yield return tracker.DialogCoroutine;
		rewards.View.Close();
		DialogBackdrop.SetActive(false);
	}
	#endregion
}
