/*
 * Manages one arena session built from an inventory collection named "arena", a goal looked up by
 * a fixed id, and store purchases. Public methods check that the service is READY and, where
 * needed, whether a session exists. They then either return an immediate failure op or wrap a
 * coroutine in an async op. Purchasing refreshes the account and collection, resets the goal's
 * progress, then rebuilds ActiveArenaSession through InternalRefresh; adding a card updates the
 * collection and rebuilds the session the same way. Arena reward messages are hidden when the
 * inbox reports them while enabled, and once at initialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TC;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.Account;

using OBDALIA.NBAEngine.Client;
using OBDALIA.NBAEngine.Models;

using UnityEngine;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using TC.CCGEngine.Models;
using TC.CCGEngine.Services;
using CoreExtensions;
using OBDALIA.Contests;

public partial class ArenaService<TLocalAccount> : AuthenticatedBaseService<TLocalAccount>, IArenaService
	where TLocalAccount : BaseLocalAccount 
{
  [ObjectRegistryDependency]
  protected IStoreService _storeService;
  
  [ObjectRegistryDependency]
  protected IAccountService _accountService;

  [ObjectRegistryDependency]
  protected IInventoryService _inventoryService;
    
  [ObjectRegistryDependency]
  protected IDeckService _deckService;
	
    [ObjectRegistryDependency]
  protected IGoalService _goalService;
  
  [ObjectRegistryDependency]
  protected IServerMessageInbox _serverMessageInbox;
  
  [ObjectRegistryDependency]
  protected TC.Analytics.IAnalyticsService _analyticsService;
  
  /// <summary>
  /// Uses the same fixed goal id as the purchase reset and the reward message lookup; it is null
  /// when the goal service has no such goal.
  /// </summary>
  protected Goal _activeArenaSessionGoal
  {
    get
    {
      return _goalService.GetGoal("87530f97-161c-4eed-a061-94bf681038b5");
    }
  }
  
  /// <summary>
  /// True only when the goal, its progress and a session all exist and the goal was last rewarded
  /// before the session's collection was created, so a reward from an earlier session does not
  /// count for the current one.
  /// </summary>
  protected bool _activeArenaSessionCanBeRewarded
  {
    get
    {
      if (_activeArenaSessionGoal == null)
        return false;
        
      GoalProgress progress = _goalService.GetProgress(_activeArenaSessionGoal);
      if (progress == null || ActiveArenaSession == null)
        return false;
      
      return (progress.LastRewardedAt < ActiveArenaSession.CreatedAt);
    }
  }
  	
  /// <summary>
  /// Returns the first active reward:arena message whose data carries the arena goal id, or null
  /// when none matches.
  /// </summary>
  protected ServerMessage _activeArenaSessionRewardMessage
  {
	get
	{
		List<ServerMessage> rewardMessages = new List<ServerMessage>( _serverMessageInbox.FindActiveMessages( x =>  x.Type == "reward:arena" ) );
		
		return rewardMessages.FirstOrDefault( x => x.Data.GoalId == "87530f97-161c-4eed-a061-94bf681038b5" );
	}
  }
  
  public ArenaSession ActiveArenaSession { get; protected set; }
  
  /// <summary>
  /// Returns 0 instead of failing when the service is not ready, no session or goal exists, there
  /// is no progress yet, or the stat id was never recorded.
  /// </summary>
  public int GetStatValue(string statId)
  {
    if (Status != ServiceStatus.READY || ActiveArenaSession == null)
      return 0;
    
    if (_activeArenaSessionGoal == null)
      return 0;
      
    GoalProgress progress = _goalService.GetProgress(_activeArenaSessionGoal);
    if (progress == null)
      return 0;
    
    Dictionary<string, int> stats = progress.StatValues;
    return stats.ContainsKey(statId) ? stats[statId] : 0;
	}
    
  /// <summary>
  /// Refused with FAILED while a session is active, so a second arena collection cannot be bought
  /// over the current one.
  /// </summary>
  public IAsyncOp<PurchaseStatus> PurchaseArenaSession( string productId ) 
  {
    if (Status != ServiceStatus.READY || ActiveArenaSession != null)
      return new FailureOp<PurchaseStatus>(PurchaseStatus.FAILED);
      
    return this.AsyncOp<PurchaseStatus>(InternalPurchaseAttempt(productId));
  }
  
  /// <summary>
  /// Refused once the session reports complete decks; rejectedCards is optional and is used only
  /// for analytics.
  /// </summary>
  public IAsyncOp<bool> AddCard( Card card, List<Card> rejectedCards = null )
   {
    if (Status != ServiceStatus.READY || ActiveArenaSession == null || ActiveArenaSession.CompleteDecks)
      return new FailureOp<bool>(false);

    return this.AsyncOp<bool>(InternalAddCard(card, rejectedCards));
  }

  public IAsyncOp<bool> UpdateProgress(Dictionary<string, int> statValues)
  {
    if (Status != ServiceStatus.READY || ActiveArenaSession == null)
      return new FailureOp<bool>(false);

    return this.AsyncOp<bool>(InternalUpdateProgress(statValues));
  }

  public IAsyncOp<bool> RetireArena()
  {
    if (Status != ServiceStatus.READY || ActiveArenaSession == null)
      return new FailureOp<bool>(false);

    return this.AsyncOp<bool>(InternalArenaRetirement());
  }
   
   /// <summary>
   /// Unlike the other actions, this does not require an active session; its failure op carries a
   /// null reward.
   /// </summary>
   public IAsyncOp<ArenaSession.Reward> RewardArena()
  {
    if (Status != ServiceStatus.READY)
      return new FailureOp<ArenaSession.Reward>(null);

    return this.AsyncOp<ArenaSession.Reward>(InternalArenaReward());
  }
  
    /// <summary>
    /// Paired with OnDisable so the handler is detached whenever the component is disabled.
    /// </summary>
    public void OnEnable()
  {
    _serverMessageInbox.NewMessagesReceived += OnNewMessagesReceived;
  }
  
  public void OnDisable()
  {
    _serverMessageInbox.NewMessagesReceived -= OnNewMessagesReceived;
  }
  
  /// <summary>
  /// The session is built first; messages already in the inbox are then hidden here, because the
  /// handler only sees the messages passed to it.
  /// </summary>
  protected override IEnumerator Initialize()
  {
    yield return StartCoroutine(InternalRefresh());
    OnNewMessagesReceived(_serverMessageInbox.ActiveMessages);
  }
  
  protected void OnNewMessagesReceived(ServerMessage[] messages)
  {
    foreach (ServerMessage message in messages)
    {
      if (message.Type == "reward:arena")
        message.Hidden = true;
    }
  }
  
  /// <summary>
  /// Yields the final PurchaseStatus as its last value, which stays FAILED when the store returns
  /// no purchase. A successful purchase waits for both refreshes before resetting goal progress, so
  /// the rebuilt session starts with fresh stats and the refreshed collection.
  /// </summary>
  protected IEnumerator InternalPurchaseAttempt( string productId )
  {
    PurchaseStatus purchaseStatus = PurchaseStatus.FAILED;
	  
    Product arenaProduct = _storeService.GetProduct( productId );
    IAsyncOp<Purchase<CardPack>> purchaseAttempt = _storeService.Purchase( arenaProduct, null );
    yield return this.WaitFor(purchaseAttempt);
    
    if ( purchaseAttempt.Value != null )
    {
		  purchaseStatus = purchaseAttempt.Value.Status;
  
		  if( purchaseAttempt.Value.Status == PurchaseStatus.SUCCESSFUL )
		  {
        yield return this.WaitFor(new List<IAsyncOp>()
        {
          _accountService.RefreshAccount(),
          _inventoryService.RefreshCollection( purchaseAttempt.Value.Result.Collection.Id )
        });
        	
        _goalService.ResetProgress(_goalService.GetGoal("87530f97-161c-4eed-a061-94bf681038b5"));
        yield return StartCoroutine(InternalRefresh());
      }
    }
    
	  yield return purchaseStatus;
  }
  
  /// <summary>
  /// Without the arena collection the session is cleared, which is what lets PurchaseArenaSession
  /// go ahead again. The player deck is given the account team's abbreviation before the session
  /// wraps it.
  /// </summary>
  protected IEnumerator InternalRefresh()
  {    
    CardCollection arenaCollection = _inventoryService.CardCollectionByName("arena");
    
    if (arenaCollection == null)
    {
      ActiveArenaSession = null;
      yield break;
    }

    PlayerCardDeck playerDeck = _deckService.GetPlayerCardDeck(arenaCollection.Id);
    playerDeck.TeamId = _accountService.GetTeam().Abbreviation;
    ActionCardDeck actionDeck = _deckService.GetActionCardDeck(arenaCollection.Id);
    ActiveArenaSession = new ArenaSession(arenaCollection.Id, arenaCollection.CreatedAt, playerDeck, actionDeck);
    
    yield return null;
  }
    
  /// <summary>
  /// Sends the single card id to the session collection and yields true only if the update has no
  /// error and has a response. Analytics and the refresh run only on success.
  /// </summary>
  protected IEnumerator InternalAddCard( Card card, List<Card> rejectedCards )
  {
    string[] cardIds = new string[] { card.Id };
    var updateOp = _inventoryService.UpdateCollection(ActiveArenaSession.Id, cardIds); 
    yield return this.WaitFor(updateOp);

    bool success = (!updateOp.HasError && updateOp.HasResponse);
    if (success)
    {
      // Counts cards in both decks on the session object from before the refresh. For example, 3
      // action and 4 player cards give round 7.
      int round = ActiveArenaSession.ActionDeck.Items.Count + ActiveArenaSession.PlayerDeck.Items.Count;
      AnalyticallyTrackCardAddition( round, card, rejectedCards );
      
      yield return StartCoroutine(InternalRefresh());
    }

    yield return success;
  }
  
  /// <summary>
  /// The analytics event is sent before the goal update, so it is logged even if the update fails;
  /// yields the goal op's boolean value.
  /// </summary>
  protected IEnumerator InternalUpdateProgress(Dictionary<string, int> statValues)
  { 
    AnalyticallyTrackProgressUpdate( statValues );
    
    IAsyncOp<bool> goalOp = _goalService.UpdateProgress(_activeArenaSessionGoal, statValues);
    yield return this.WaitFor(goalOp);

    yield return goalOp.Value;
  }
  
  /// <summary>
  /// Retirement is recorded as the arena:retired stat set to 1 on the goal; yields false when the
  /// goal is missing.
  /// </summary>
  protected IEnumerator InternalArenaRetirement()
  {
    bool result = false;
    Goal arenaGoal = _activeArenaSessionGoal;
    if(arenaGoal != null)
    {
      IAsyncOp<bool> retireOp = _goalService.UpdateProgress(arenaGoal, "arena:retired", 1);
      yield return this.WaitFor(retireOp);
      
      result = retireOp.Value;
    }
    
    yield return result;
  }
  
  protected void AnalyticallyTrackCardAddition( int round, Card chosenCard, List<Card> rejectedCards )
  {
    AnalyticallyTrackCard( "arena_card_chosen", round, chosenCard );

    if( rejectedCards != null )
    {
      foreach( Card card in rejectedCards )
        AnalyticallyTrackCard( "arena_card_rejected", round, card );
    }
  }
  
  protected void AnalyticallyTrackCard( string eventName, int round, Card card )
  {
    Dictionary<string, object> eventData = new Dictionary<string, object>();
    eventData.Add( "card", card.Id );
    eventData.Add( "arena_session_id", ActiveArenaSession.Id );
    eventData.Add( "round", round.ToString() ); 
    
    _analyticsService.Track( eventName, eventData, true );
  }
  
  /// <summary>
  /// Each stat becomes a string-valued entry; a stat named arena_session_id would make the later
  /// Add throw on the duplicate key.
  /// </summary>
  protected void AnalyticallyTrackProgressUpdate( Dictionary<string, int> statValues )
  {
    Dictionary<string, object> eventData = new Dictionary<string, object>();
    foreach( string key in statValues.Keys )
      eventData.Add( key, statValues[key].ToString() );
      
    eventData.Add( "arena_session_id", ActiveArenaSession.Id );
      
     _analyticsService.Track( "arena_match_completion", eventData, true );
  }
  
  protected void AnalyticallyTrackCompletion()
  {
    Dictionary<string, object> eventData = new Dictionary<string, object>();
    eventData.Add( "win_count", ActiveArenaSession.WinCount.ToString() );
    eventData.Add( "loss_count", ActiveArenaSession.LossCount.ToString() ); 
    eventData.Add( "retired", ActiveArenaSession.IsRetired.ToString() );
    eventData.Add( "arena_session_id", ActiveArenaSession.Id );

    
     _analyticsService.Track( "arena_session_completion", eventData, true );
  }
}
