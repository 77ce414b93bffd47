/*
 * Drives the arena scene. Start injects registry dependencies and waits for services. It then
 * opens the first screen from the session state: PURCHASE when there is no session, STATUS when
 * the decks are complete, and DRAFT otherwise. Each screen runs to completion, and its Result
 * picks the next screen. This loops until a screen type has no entry in Views, at which point the
 * main menu loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CoreExtensions;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

public class ArenaMainController : MonoBehaviour, IObjectRegistryClient
{
    [Serializable]
    public class TypeViewPair
    {
        public ArenaMiniView.ViewType ViewType;
        public ArenaMiniView ViewObject;
    }
    
    public List<TypeViewPair>       Views;
    
    [ObjectRegistryDependency]
    protected IArenaService          _arenaService;
    
    public IEnumerator Start() 
    {
        this.InjectObjectRegistryDependencies();
        yield return this.StartAndWaitFor(this.WaitForServiceDependencies());
        
        if (_arenaService.ActiveArenaSession == null)
        {
            ShowAndTrack(ArenaMiniView.ViewType.PURCHASE);
        }
        else if(_arenaService.ActiveArenaSession.CompleteDecks)
        {
            ShowAndTrack(ArenaMiniView.ViewType.STATUS);
        }
        else
        {
            ShowAndTrack(ArenaMiniView.ViewType.DRAFT);
        }

        yield return new WaitForEndOfFrame();
        // Cleared only after one frame has been rendered, so the scene transition waits until the
        // first screen has started.
        SceneTransition.WaitForScene = false;
    }
    
    protected void ShowAndTrack(ArenaMiniView.ViewType viewType)
    {
        // Uses the first pair whose type matches. No match, for example a NULL result, leads to
        // the main menu.
        var pair = Views.Find(pair => pair.ViewType == viewType);
        if (pair == null)
        {
            LoadMainMenu();
        }
        else
        {
            StartCoroutine(TrackView(pair.ViewObject));
        }
    }

    protected IEnumerator TrackView(ArenaMiniView view)
    {
        if (view == null) 
        {
            yield break;   
        }

        var viewCoroutine = view.Display(_arenaService);
        yield return viewCoroutine;
        // Chains to the next screen by the result the finished view set.
        ShowAndTrack(view.Result);
    }

    protected void LoadMainMenu()
    {
        SceneTransition.LoadScene("MainMenu");    
    }
}
