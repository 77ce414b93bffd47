/*
 * Shows an action card as a small diamond and slides a detail panel in or out beside it.
 * ShowDetail and HideDetail both call one routine. That routine either snaps the panel to its end
 * state or tweens its position and alpha together over ShowDetailDuration. Awake starts the panel
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.CCGEngine.Web;
using OBDALIA.NBAEngine.Models;


public class ActionCardDiamondView : ActionCardView {

	public CanvasGroup DiamondDetail;
	public AnimationCurve RevealDetailCurve;
	public float ShowDetailDuration = 0.125f;

	protected override ImageSize ImageSize
	{
		get { return global::ImageSize.SMALL_256; }
	}

	public override void Bind( IActionCardData cardData, bool skipImage = false )
	{
		base.Bind(cardData, skipImage);
	}

	public void ShowDetail(bool animate = true)
	{
		ShowHideDetail(true, animate);
	}

	public void HideDetail(bool animate = true)
	{
		ShowHideDetail(false, animate);
	}

	protected void Awake()
	{
		DiamondDetail.gameObject.SetActive(false);
	}


	private void ShowHideDetail(bool show, bool animate)
	{
		// The hidden spot is x 200 and the shown spot is x -440, both at y 140, so showing moves
		// the panel 640 units to the left.
		Vector3 destPos = !show ? new Vector3(200f, 140f, 0f) : new Vector3(-440f, 140f, 0f);
		float destAlpha = !show ? 0f : 1f;

		if(!animate)
		{
			DiamondDetail.transform.localPosition = destPos;
			DiamondDetail.alpha = destAlpha;
			DiamondDetail.gameObject.SetActive(show);
		}
		else
		{
			if(show)
			{
				// Showing first resets the panel to the hidden spot and zero alpha before
				// activating it, so the tween always starts from the same state.
				DiamondDetail.alpha = 0f;
				DiamondDetail.transform.localPosition = new Vector3(200f, 140f, 0f);
				DiamondDetail.gameObject.SetActive(true);
			}

			DiamondDetail.transform.DOLocalMove( destPos, ShowDetailDuration ).SetEase(RevealDetailCurve);

			var tweener = DOTween.To(()=>DiamondDetail.alpha, x=>DiamondDetail.alpha = x, destAlpha, ShowDetailDuration);
			// Deactivation waits for the fade tween to complete; deactivating at once would cut
			// the fade-out short.
			if(!show)
			{
				tweener.OnComplete(
					()=>{
						DiamondDetail.gameObject.SetActive(false);
					});
				
			}
		}

	}
}
