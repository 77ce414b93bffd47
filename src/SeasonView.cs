/*
 * Shows the active season. Configure reads ActiveSeason, hands it to the context slider and info
 * view, and sets the title from the mode and playoff round. Animations run the slider, info view
 * and control coroutines in parallel. Play picks a full action-card deck, through a dialog when
 * there is a choice, and launches the current match. Retire confirms, asks the service to retire,
 * then reconfigures and re-animates the child views. When opened with ComingFromGame, a popup can
 * report a finished season or the start of the playoffs.
 */
using CoreExtensions;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OBDALIA.ObjectRegistry;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.NBAEngine.Models;

public class SeasonView : BaseView<SeasonView.Input, bool> {
	public TextMeshProUGUI Title;
    public SeasonContextSlider ContextSlider;
	public SeasonInfoView InfoView;
	public Button BackButton;
	public Button PlayButton;
	public Button RetireButton;
	public LoadingBar LoadingIcon;
    public CanvasGroup FadeGroup;

	[ObjectRegistryDependency]
	protected ISeasonsService		_seasonsService;

	[ObjectRegistryDependency]
	protected IServerMessageInbox	_serverMessageInbox;

    protected Season        _season;

    /// <summary>
    /// When ComingFromGame is true, ShowTransitionPopup may show a season-complete or playoff-start
    /// popup.
    /// </summary>
    public class Input {
        public bool ComingFromGame;
    }

    public override void Configure(Input data)
    {
        _clickBlockerAlphaOverride = 0f;
        base.Configure (data);
		Registry.InjectDependencies(this);

        // RetireCo reconfigures the children from this stored reference rather than reading
        // ActiveSeason again.
        _season = _seasonsService.ActiveSeason;
        ContextSlider.Configure(_season);
		InfoView.Configure(_season);

		ConfigureTitle();

		BackButton.onClick.AddListener(OnBack);
		PlayButton.onClick.AddListener(OnPlay);
		RetireButton.onClick.AddListener(OnRetire);

		LoadingIcon.gameObject.SetActive(false);

		// Zero alpha so AnimateIn can fade the whole view in.
		FadeGroup.alpha = 0f;
	}

	public override IEnumerator AnimateIn() {
		var animationRoutines = new List<IEnumerator>();

		animationRoutines.Add(ContextSlider.AnimateIn());
		animationRoutines.Add(InfoView.AnimateIn());
		animationRoutines.Add(ControlsAnimateIn());
		FadeGroup.DOFade(1f, 0.25f).WaitForCompletion();

		// The popup opens at the start of the animations, not after they finish.
		ShowTransitionPopup();

		yield return this.StartAndWaitForParallelExecution(animationRoutines);
	}

	public override IEnumerator AnimateOut(){
		var animationRoutines = new List<IEnumerator>();

		animationRoutines.Add(ContextSlider.AnimateOut());
		animationRoutines.Add(InfoView.AnimateOut());
		animationRoutines.Add(ControlsAnimateOut());
		this.StartAndWaitForParallelExecution(animationRoutines);
		yield return FadeGroup.DOFade(0f, 0.5f).WaitForCompletion();
	}
	
	public override void OnDisplay (bool firstAppearance){
        
	}

	public override void WillDestroy ()
	{
	}

	protected void OnBack(){ 
		Close();
	}

	protected void OnPlay(){
		StartCoroutine(PlayCo());
	}

	protected void OnRetire(){
		StartCoroutine(RetireCo());
	}

	protected void ShowTransitionPopup(){
		// A finished season is checked in order: missing qualification, then a playoff loss, then
		// a won final. Example: RegularWins 5 with SpecialQualifyingCount 6 gives the
		// did-not-qualify text. A finished season matching none of these gets the SEASON COMPLETE
		// title with no message.
		if (this._data.ComingFromGame){

			GenericPopupData popupData = null;

			if (_season.SeasonFinished){
				popupData = new GenericPopupData{
					TitleText = "SEASON COMPLETE",
					YesNo = false
				};

				if (_season.RegularWins < _season.SpecialQualifyingCount){
					popupData.MessageText = "YOU DIDN'T QUALIFY FOR PLAYOFFS. BETTER LUCK NEXT TIME!";
				} else if (_season.PlayoffLosses > 0){
					popupData.MessageText = "YOU LOST A PLAYOFF MATCH.";
				} else if (_season.PlayoffWins == _season.SpecialMatchCount){
					popupData.TitleText = "NBA CHAMPION";
					popupData.MessageText = "CONGRATULATIONS! YOU WON THE FINALS!";
				}
			} else if (_season.Mode == Season.ModeType.PLAYOFF && _season.PlayoffSeasonMatchIndex == 0 && _season.CurrentMatch.GameIndex == 0){
				popupData = new GenericPopupData{
					TitleText = "THE PLAYOFFS",
					MessageText = "CAN YOU MAKE IT ALL THE WAY TO THE FINALS?",
					YesNo = false
				};
			}
			
			if (popupData != null){
				PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
			}
		}
	}

	/// <summary>
	/// A finished season takes priority. Playoff index 0 to 3 maps to four round names, and any
	/// other index or mode falls back to REGULAR SEASON. Example: PLAYOFF with index 2 gives
	/// CONFERENCE FINALS.
	/// </summary>
	protected void ConfigureTitle(){
		string titleText;

		if (_season.SeasonFinished){
			titleText = "SEASON REWARDS";
		} else if (_season.Mode == Season.ModeType.PLAYOFF && _season.PlayoffSeasonMatchIndex == 0){
			titleText = "CONFERENCE QUARTERFINALS";
		} else if (_season.Mode == Season.ModeType.PLAYOFF && _season.PlayoffSeasonMatchIndex == 1){
			titleText = "CONFERENCE SEMIFINALS";
		} else if (_season.Mode == Season.ModeType.PLAYOFF && _season.PlayoffSeasonMatchIndex == 2){
			titleText = "CONFERENCE FINALS";
		} else if (_season.Mode == Season.ModeType.PLAYOFF && _season.PlayoffSeasonMatchIndex == 3){
			titleText = "THE FINALS";
		} else {
			titleText = "REGULAR SEASON";
		}

		Title.text = titleText;
	}

	/// <summary>
	/// Play and Retire are hidden for a finished season. The single yield lets this run as one of
	/// the parallel routines.
	/// </summary>
	protected IEnumerator ControlsAnimateIn(){
		PlayButton.gameObject.SetActive(!_season.SeasonFinished);
		RetireButton.gameObject.SetActive(!_season.SeasonFinished);

		yield return null;
	}

	protected IEnumerator ControlsAnimateOut(){
		PlayButton.gameObject.SetActive(false);
		RetireButton.gameObject.SetActive(false);

		yield return null;
	}

	/// <summary>
	/// Only decks with exactly 12 items count as full. With any full deck and more than one deck in
	/// total, the player chooses among the full decks only; with a single deck that is full, it is
	/// used directly. Example: decks of 12 and 8 items open a dialog listing just the first.
	/// </summary>
	protected IEnumerator PlayCo(){
		IDeckService aDecks = Registry.Find<IDeckService>();
    	ActionCardDeck[] actionDecks = aDecks.GetActionCardDecks();
		ActionCardDeck actionDeck = null;

		var fullDecks = new List<ActionCardDeck>();
		foreach(var deck in actionDecks) {
			if(deck.Items.Count == 12) {
				fullDecks.Add(deck);
			}
		}

		if(fullDecks.Count > 0 && actionDecks.Length > 1) {
			var tracker = PopupManager.Instance.Display<PlaybookSelectDialogData, ActionCardDeck>(PopupManagerViews.PLAYBOOK_SELECT_DIALOG,
				new PlaybookSelectDialogData {
					ActionCardDecks = fullDecks
			});

			yield return tracker.DialogCoroutine;

			if(tracker.DialogOutput != null){
				actionDeck = tracker.DialogOutput;
			} else {
				// Cancelling sets the result to false and leaves this view open.
				_result = false;
				yield break;          // bail when the dialog's been cancelled
			}
		} else if(fullDecks.Count == 1)
			actionDeck = fullDecks[0];

		// Reached when no deck has 12 items; the view stays open behind the popup.
		if(actionDeck == null) {
			GenericPopupData popupData = new GenericPopupData();
			popupData.TitleText = "Need a Full Playbook";
			popupData.MessageText = "Open Roster to build a full Playbook.";
			PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
			yield break;
		}
		
		GameEngineDirectives engineDirectives;

		engineDirectives = new GameEngineDirectives();
		engineDirectives.AiDifficulty = _season.CurrentMatch.Difficulty;

		// send the deck to the controller to launch the game
		SeasonGame.Launch(actionDeck.Id, _season.CurrentMatch, engineDirectives);

		// The view closes only after the launch call returns.
		Close();
	}

	protected IEnumerator RetireCo(){
		GenericPopupData popupData = new GenericPopupData{
			TitleText = "Retire Season",
			MessageText = "Would you like to retire? Retiring will end your season now with your current progress.",
			YesNo = true
		};		

		var confirmationTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
		yield return confirmationTracker.DialogCoroutine;

		if (confirmationTracker.DialogOutput){
			// The retire request starts before the outgoing animations so the two overlap.
			var retireOp = _seasonsService.RetireSeason();

			var animationOutRoutines = new List<IEnumerator>();

			animationOutRoutines.Add(ContextSlider.AnimateOut());
			animationOutRoutines.Add(InfoView.AnimateOut());
			animationOutRoutines.Add(ControlsAnimateOut());
			yield return this.StartAndWaitForParallelExecution(animationOutRoutines);

			// The loading icon shows only if the request is still running once the animations end.
			if (!retireOp.Done) {
				yield return LoadingIcon.FadeIn();
				yield return this.WaitFor(retireOp);
				yield return LoadingIcon.FadeOut();
			}

			// Reconfigured and retitled from _season so the refreshed state, such as SEASON
			// REWARDS once SeasonFinished is set, is what animates back in.
			ContextSlider.Configure(_season);
			InfoView.Configure(_season);

			ConfigureTitle();
			
			var animationInRoutines = new List<IEnumerator>();

			animationInRoutines.Add(ContextSlider.AnimateIn());
			animationInRoutines.Add(InfoView.AnimateIn());
			animationInRoutines.Add(ControlsAnimateIn());
			yield return this.StartAndWaitForParallelExecution(animationInRoutines);
		}
	}
}
