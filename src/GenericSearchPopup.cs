/*
 * Modal text-entry popup whose result is the entered search string. Configure fills the labels and
 * remembers the previous search, and OnDisplay focuses the field with the caret at the end. Edits
 * are forced to upper case. Ending an edit and closing both finish through ProcessEntry, which
 * stores the result, plays a click and closes.
 */
using DG.Tweening;
using System.Collections;
using OBDALIA.ObjectRegistry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenericSearchPopup : BaseView<GenericSearchPopupData, string> 
{
	public TextMeshProUGUI SearchCallToAction;
	public InputField SearchField;
	public Text PlaceholderSearchText;
	public Text SearchTextField;

	/// <summary>
	/// Empty by default; Configure replaces it with the data's PreviousSearchString.
	/// </summary>
	private string _originalSearchString = string.Empty;

	public string SearchString
	{
		get 
		{ 
			return SearchField.text; 
		}
		set 
		{
			SearchField.text = value != null ? value : string.Empty;
		}
	}

	public override void Configure(GenericSearchPopupData data)
	{
		base.Configure(data);
		_clickBlockerAlphaOverride = 0.8f;
		SearchCallToAction.text = data.CallToAction;
		_originalSearchString = data.PreviousSearchString;
		PlaceholderSearchText.text = data.PlaceHolderSearchText;
		SearchField.caretBlinkRate = 1.5f;
	}

	public override void OnDisplay(bool firstAppearance)
	{
		SearchField.Select();
		SearchField.MoveTextEnd(true);
	}

	public void OnEndEdit()
	{
		StartCoroutine(OnEndEditCo());
	}

	IEnumerator OnEndEditCo()
	{
		yield return new WaitForSeconds(0.3f);
		ProcessEntry();
	}

	public void OnValueChanged(string value)
	{
		SearchCallToAction.text = SearchCallToAction.text.ToUpper();
		SearchString = SearchString.ToUpper();
	}

	public void OnClosePressed()
	{
		// Closing restores the previous search first, so the caller gets it back unchanged instead
		// of the edited text.
		SearchString = _originalSearchString;
		ProcessEntry();
	}

	public void ProcessEntry()
	{
		_result = SearchString;
		Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
		Close();
	}

	public override void WillDestroy()
	{
	}
}
