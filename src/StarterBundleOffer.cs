/*
 * Configure passes only the background alpha on to the click blocker. On every display, after 0.1
 * s, the popup restarts an endless linear star rotation and gives the star's canvas its own
 * sorting at order 90, so it draws above canvases with lower orders.
 */
using CoreExtensions;
using DG.Tweening;
using NBAEngine.Models;
using System.Collections.Generic;
using TC;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using UnityEngine.UI;
using static ViewDynamics;

public class StarterBundleOfferData
{
    public float BackgroundAlpha = 0.85f;
}

public class StarterBundleOffer : BaseView<StarterBundleOfferData, bool>
{
    public Image Star;

    public GameObject Pack;
    
    public override void Configure(StarterBundleOfferData data)
    {
        base.Configure(data);

        _clickBlockerAlphaOverride = Data.BackgroundAlpha;
    }
	
	public override void OnDisplay(bool firstAppearance)
	{
        // Unlike the rewards popup, this runs on every display, so each one restarts the endless
        // star rotation.
        ConfigureCards();
	}

	private void ConfigureCards()
	{
		StartCoroutine(ConfigureCardsCo());
	}

    private System.Collections.IEnumerator ConfigureCardsCo()
    {
        yield return new WaitForSeconds(.1f);

        ShowPack();

        Canvas starCanvas = Star.GetComponent<Canvas>();

        // This is needed for popups
        starCanvas.overridePixelPerfect = true;
        starCanvas.overrideSorting = true;

        starCanvas.sortingOrder = 90;
    }

    private void ShowPack()
    {
		// DOBlendableLocalRotateBy adds to any rotation already running, so old tweens are killed
		// first to keep repeated displays from stacking spins.
		Star.transform.DOKill();
		// One full turn of -360° about z takes 8 s, and SetLoops(-1) repeats it forever.
		Star.transform.DOBlendableLocalRotateBy(new Vector3(0f, 0f, -360f), 8f, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);
		Star.gameObject.SetActive(true);
    }

    public override void WillDestroy()
    {
    }
}
