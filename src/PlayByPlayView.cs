/*
 * Play-by-play screen. Configure stretches the view over its parent, fills ListContainer with a
 * random number of PlayByPlayRow prefabs, then appends one FinalScoreRow that shows the two scores
 * from the input. Back closes the view.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayByPlayView : BaseView<PlayByPlayInput, bool>
{
	protected const string _prefabPrefix = "Prefabs/DialogUI/Misc/";

	// Child Reference Properties
	public Button BackButton;
	public Button PlayAgainButton;
	public Transform ListContainer;

	// Run-Time Properties
	protected List<PlayByPlayRow> _rows;
	protected FinalScoreRow _finalRow;

	public PlayByPlayView() { }

	#region View Life Cycle

	public override void Configure (PlayByPlayInput data)
	{
		base.Configure(data);

		_rows = new List<PlayByPlayRow>();

		var rect = transform as RectTransform;
		// Zero offsets make the rect fill its parent's anchors.
		rect.offsetMin = Vector2.zero;
		rect.offsetMax = Vector2.zero;
		rect.localScale = Vector3.one;

		// Attach Event Handlers
		BackButton.onClick.AddListener(OnBackPressed);
		PlayAgainButton.onClick.AddListener(OnPlayAgainPressed);

		ConfigurePlayRows();
		// Runs after the play rows so the final score row is the last child in the list.
		ConfigureFinalScoreRow();
	}

	public override void OnDisplay (bool firstAppearance)
	{
	}

	public override void WillDestroy()
	{
	}

	#endregion

	protected void ConfigurePlayRows()
	{
		GameObject playByPlayRow = Resources.Load(_prefabPrefix + "PlayByPlayRow") as GameObject;
		// The seed is the whole seconds since startup, so views built within the same second get
		// the same row count.
		UnityEngine.Random.seed = (int)Time.time;
		// The int overload excludes the maximum, giving 15 to 29 rows.
		int rowCount = UnityEngine.Random.Range(15, 30);
		for (int i = 0; i < rowCount; i++)
		{
			GameObject rowInstance = ObjMgr.Instance.Instantiate(playByPlayRow);
			// Passing false keeps the prefab's local layout rather than its world position under
			// the new parent.
			rowInstance.transform.SetParent(ListContainer, false);
			rowInstance.name = "PlayByPlayRow_" + i;
			PlayByPlayRow row = rowInstance.GetComponent<PlayByPlayRow>();
			row.Configure();
			_rows.Add(row);
		}
	}

	protected void ConfigureFinalScoreRow()
	{
		GameObject finalScoreRowInstance = ObjMgr.Instance.InstantiateFromResources(_prefabPrefix + "FinalScoreRow");
		finalScoreRowInstance.transform.SetParent(ListContainer, false);
		finalScoreRowInstance.name = "FinalScoreRow";
		FinalScoreRow finalRow = finalScoreRowInstance.GetComponent<FinalScoreRow>();
		finalRow.User1Score.text = _data.User1Score.ToString();
		finalRow.User2Score.text = _data.User2Score.ToString();
		_finalRow = finalRow;
	}

	protected void OnBackPressed ()
	{
		Close();
	}

	protected void OnPlayAgainPressed ()
	{

	}
}
