/*
 * Boot splash. Awake sets app-wide frame rate, single-touch input and console redirection and
 * records a bootup event. Start then waits a second, fades the logo out and loads the scene named
 * in NextScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TC.Tools;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Collection;
using OBDALIA.Renrevel.Editor;
using OBDALIA.Renrevel.SampleData;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Account;
using Pathfinding.Serialization.JsonFx;
using Dateable = TC.Serialization.Dataable;
using Identifiable = TC.Serialization.Identifiable;
using Matchable = TC.Serialization.Matchable;
using TC.Unity;
using TC.AppConfig;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using DG.Tweening;
using TC.Analytics;

public class IntroLogos : MonoBehaviour {

    public Image FentaRioLogo;
    public string NextScene;

    public void Awake()
    {
        Application.targetFrameRate = 60;
        Input.multiTouchEnabled = false;
        Console.SetOut(new DebugLogWriter());

        Analytics.TrackBootup();
    }

    public IEnumerator Start()
    {

        yield return new WaitForSeconds(1f);

        yield return StartCoroutine(Hide(FentaRioLogo));

        SceneManager.LoadScene(NextScene);
    }

    /// <summary>
    /// DOTween interpolates from the logo's current color to transparent white over 0.5 seconds, so
    /// any tint also shifts to white as it fades. The coroutine resumes once the tween completes.
    /// </summary>
    IEnumerator Hide(Image logo)
    {
        var transparent = new Color(1f, 1f, 1f, 0f);

        var tween = DOTween.To(() => logo.color, (color) => { logo.color = color;}, transparent, 0.5f);
        yield return tween.WaitForCompletion();
    }


}
