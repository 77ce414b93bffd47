using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CoreExtensions;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Message;
using OBDALIA.Renrevel.Account;
using OBDALIA.Utils;
using OBDALIA.ObjectRegistry;

public class ServerMessageInbox<TServerMessage, TLocalAccount, TRemoteAccount> :
        AuthenticatedBaseService<TLocalAccount>,
        IServerMessageInbox<TServerMessage>
        where TServerMessage : ServerMessage
        where TLocalAccount : BaseLocalAccount, new()
        where TRemoteAccount : BaseRemoteAccount
    {
    //--------------------------------------------------
    // dependencies
    //--------------------------------------------------
    /// <summary>
    /// The connection to the Server
    /// </summary>
    [ObjectRegistryDependency]
    protected IServerConnection<TServerMessage> _serverConnection;

    /// <summary>
    /// The Servivce that allows the client to call the messages REST API
    /// </summary>
    [ObjectRegistryDependency]
    protected IServerMessageClient<TServerMessage> _serverMessageClient;

    /// <summary>
    /// The Service that handles cookie, tickets, terms
    /// </summary>
    [ObjectRegistryDependency]
    protected IAccountService<TLocalAccount, TRemoteAccount> _accountService;

    /// <summary>
    /// The ids of the server messages the client has received
    /// </summary>
    protected HashSet<string> _receivedMessageIds = new HashSet<string>();

    /// <summary>
    /// The list of server messages that are active and visible to a user
    /// </summary>
    protected List<TServerMessage> _activeMessages = new List<TServerMessage>();

    // event for notifying system about new messages that are in the Inbox
    public event Action<TServerMessage[]> NewMessagesReceived;

    public event Action<TServerMessage> AcceptedMessageProcessed;

    /// <summary>
    /// Gets a copy of all of the active (unchecked) messages in the inbox.
    /// </summary>
    public TServerMessage[] ActiveMessages
    {
        // Returns a copy, so callers cannot change the inbox through it.
        get { return _activeMessages.ToArray(); }
    }

    //--------------------------------------------------
    // methods
    //--------------------------------------------------
     protected override IEnumerator Initialize()
    {
        // Initialization finishes only after the first refresh.
        yield return this.StartAndWaitFor( RefreshCoroutine() );
    }
    
    public void OnEnable()
    {
        // Messages that arrive while disabled are not handled.
        _serverConnection.ServerMessagesReceived += HandleIncomingMessages;
    }

    public void OnDisable()
    {
        _serverConnection.ServerMessagesReceived -= HandleIncomingMessages;
    }

    public void OnApplicationPause( bool isPaused )
    {
        // Refreshes only on resume, not when pausing.
        if ( !isPaused )
        {
            StartCoroutine( RefreshCoroutine() );
        }
    }

    public IAsyncOp<bool> Refresh()
    {
        return this.AsyncOp<bool>( RefreshCoroutine() );
    }

    protected IEnumerator RefreshCoroutine()
    {
        bool result = false;

        // When not ready, no call is made and the result is false.
        if ( IsReady )
        {
            // The response is not read here; the lists only change through HandleIncomingMessages.
            var call = _serverMessageClient.GetMessages( null, null );
            yield return this.WaitFor( call );

            result = !call.HasError;
        }

        yield return result;
    }

    public TServerMessage[] FindActiveMessages( Predicate<TServerMessage> filter )
    {
        return _activeMessages.FindAll( filter ).ToArray();
    }

    public IAsyncOp<bool> AcceptMessage( TServerMessage message )
    {
        return this.AsyncOp<bool>( AcceptMessageCoroutine( message ) );
    }

    protected IEnumerator AcceptMessageCoroutine( TServerMessage message )
    {
        var call = _serverMessageClient.AcceptMessage( message.Id, null, null );
        yield return this.WaitFor( call );

        // On error, or when the server reports no update, the message stays active and no
        // processing or event runs.
        if ( !call.HasError && call.Response.Updated )
        {
            // Removal happens before processing and the event, so listeners already see the inbox
            // without this id; every entry with this id is removed.
            _activeMessages.RemoveAll( x => x.Id == message.Id ) ;

            yield return this.StartAndWaitFor( ProcessAcceptedMessage( message ) );

            if ( AcceptedMessageProcessed != null )
            {
                AcceptedMessageProcessed( message );
            }
            yield return true;
        }
        else
        {
            yield return false;
        }
    }

    /// <summary>
    /// This method provides a default processing logic for accepted server messages.
    /// </summary>
    protected virtual IEnumerator ProcessAcceptedMessage( TServerMessage message )
    {
        // empty implementation
        yield break;
    }

    /// <summary>
    /// This is the default handler for NewMessage events.
    /// </summary>
    protected void HandleIncomingMessages( TServerMessage[] messages )
    {
        // remove duplicate messages
        var receivedMessages = new List<TServerMessage>( messages );
        // Ids are checked before any are added, so two copies with the same id in one batch both
        // pass this filter.
        var newMessages = receivedMessages.FindAll( x => !_receivedMessageIds.Contains( x.Id ) );
        // Ids are recorded before processing, so a message dropped by ProcessNewMessage stays
        // recorded and is never processed again.
        newMessages.ForEach( x => _receivedMessageIds.Add( x.Id ) );

        StartCoroutine( HandleNewMessages( newMessages ) );
    }

    protected IEnumerator HandleNewMessages( List<TServerMessage> messages )
    {
        var routines = messages.ConvertAll<IAsyncRoutine<TServerMessage>>( x => new AsyncRoutine<TServerMessage>( ProcessNewMessage( x ) ) );

        yield return this.StartAndWaitForParallelExecution( (IEnumerator[])routines.ToArray() );

        // filter null messages
        var validMessages = routines.FindAll( x => x.Value != null ).ConvertAll( x => x.Value );

        // Only non-null results become active; returning null from ProcessNewMessage drops the
        // message.
        _activeMessages.AddRange( validMessages );

        if ( validMessages.Count > 0 && NewMessagesReceived != null )
        {
            NewMessagesReceived( validMessages.ToArray() );
        }
    }

    /// <summary>
    /// Passes the message through unchanged; overrides can yield null to keep it out of the inbox.
    /// </summary>
    protected virtual IEnumerator ProcessNewMessage( TServerMessage message )
    {
        OBDALIA.Utils.Logger.Log( string.Format( "Processing new message: {0} {1} {2}", message.Id, message.Title, message.Message ) );

        yield return message;
    }
}
