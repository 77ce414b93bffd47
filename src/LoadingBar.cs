/*
 * Animates an indeterminate loading bar by sliding the bar image sideways every frame while Loop
 * is set, and shows or hides the whole object through coroutines that fade the bar's alpha over a
 * quarter second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingBar : MonoBehaviour
{
    public Image FillImage;
    public Image BarImage;
    public bool Loop = true;

    [Range(1,10)]
    public int ProgressBarSpeed = 3;
    
    /// <summary>
    /// Reads and writes the fill fraction of BarImage, not of FillImage.
    /// </summary>
    public float FillAmount
    {
        get { return BarImage.fillAmount; }
        set { BarImage.fillAmount = value; }
    }
    
    void Update()
    {
        if(Loop)
        {
            RectTransform imagePos = BarImage.GetComponent<RectTransform>();
            Vector2 imagePosPos = imagePos.anchoredPosition;
            float imageSize = imagePos.sizeDelta.x;

            // The bar moves right at ProgressBarSpeed × 100 units per second, so speed 3 at 60 fps
            // moves it 5 units a frame. Once its x passes the image width it jumps to minus the
            // width, so the bar re-enters from the left.
            if(imagePosPos.x <= imageSize)
            {
                imagePosPos.x += ProgressBarSpeed * Time.deltaTime * 100;
            }
            else
            {
                imagePosPos.x = -imageSize;
            }

            imagePos.anchoredPosition = imagePosPos;
        }
    }

    public IEnumerator FadeIn()
    {
        gameObject.SetActive(true);
        
        //Reset the alpha channels
        BarImage.color = Color.white;
        FillImage.color = Color.white;
        
        // BarImage.FadeIn returns a tween, and WaitForCompletion makes this coroutine wait until
        // the tween finishes.
        yield return BarImage.FadeIn(0.25f).WaitForCompletion();
    }

    public IEnumerator FadeOut()
    {
        // Fades the bar's alpha to zero, then deactivates once it completes.
        yield return BarImage.FadeOut(0.25f).WaitForCompletion();
        gameObject.SetActive(false);
    }
}
