/*
 * Star slot that is hidden when empty, shown static, or played through its Animator; AnimateIn
 * also swaps in EmptySprite before the intro plays.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StarIcon : MonoBehaviour
{
	public Sprite EmptySprite;
	public Image Star;
	public Animator StarAnimator;

	public StarIcon() { }

	public void ShowEmpty ()
	{
        Star.gameObject.SetActive(false);	
	}

	public void ShowStar ()
	{
        Star.gameObject.SetActive(true);
		// The animator is switched off so the star holds its static shown state.
		StarAnimator.enabled = false;
	}

	public bool IsEmpty ()
	{
		return !Star.gameObject.activeSelf;
	}

	public void AnimateIn ()
	{
		Star.sprite = EmptySprite;
		AnimateStar(true);
	}

	public void AnimateOut ()
	{
		AnimateStar(false);
	}

	protected void AnimateStar(bool animateIn)
	{
		StarAnimator.enabled = true;
        StarAnimator.SetBool("IntroBool", animateIn);
        Star.gameObject.SetActive(true);
	}
}
