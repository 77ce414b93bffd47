/*
 * Opens a test tutorial dialog through TutorialManager's TUTORIAL_VIEW when the object starts. The
 * dialog has a title and message and is anchored at the bottom. Start keeps running until the
 * dialog's coroutine finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TeamTest : MonoBehaviour 
{
	IEnumerator Start()
	{
        var data = new TutorialViewData();
        data.Title = "Test Dialog";
        data.Message = "This is a test of some tutorial text that tells you how to do stuff and junk";
        data.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;

        var tracker = TutorialManager.Instance.Display<TutorialViewData, bool>(TutorialManagerViews.TUTORIAL_VIEW, data);

        yield return tracker.DialogCoroutine;
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
