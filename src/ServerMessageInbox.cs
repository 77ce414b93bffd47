/*
 * Extends the generic inbox with what happens when a ServerMessage arrives or is accepted.
 * Accepting a marketplace message refreshes the account and the inventory collections. Several
 * other types refresh only the account. Every accepted message then goes through the base
 * acceptance step. New messages tied to a goal are marked Hidden before the base inbox handles
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CoreExtensions;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using UnityEngine;

public class ServerMessageInbox : ServerMessageInbox<ServerMessage, Account, Peer>, IServerMessageInbox, IServerMessageInbox<ServerMessage>, IObjectRegistryClient, IService
{
    /// <summary>
    /// Filled by the object registry. It is used only when a marketplace message is accepted.
    /// </summary>
    [ObjectRegistryDependency]
    protected IInventoryService _inventoryService;

    protected override IEnumerator ProcessAcceptedMessage(ServerMessage message)
    {
        string messageType = message.Type;
        if (messageType != null)
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>(8);
            dictionary.Add("marketplace:item:purchased", 0);
            dictionary.Add("marketplace:item:sold", 0);
            dictionary.Add("marketplace:item:canceled", 0);
            dictionary.Add("communication:csr", 1);
            dictionary.Add("reward:season", 1);
            dictionary.Add("reward:achievement", 1);
            dictionary.Add("reward:league_challenge", 1);
            dictionary.Add("reward:daily_quest", 1);

            int index;
            if (dictionary.TryGetValue(messageType, out index))
            {
                switch (index)
                {
                    // Both refreshes start before either is awaited, so they run together. After
                    // the inventory refresh finishes, the account is refreshed a second time.
                    case 0:
                        {
                            IAsyncOp account_refresh = this._accountService.RefreshAccount();
                            IAsyncOp inventory_refresh = this._inventoryService.RefreshCollections();
                            yield return this.WaitFor(account_refresh);
                            yield return this.WaitFor(inventory_refresh);
                            yield return this.WaitFor((IAsyncOp)this._accountService.RefreshAccount());
                            break;
                        }
                    case 1:
                        yield return this.WaitFor((IAsyncOp)this._accountService.RefreshAccount());
                        break;
                }
            }
        }
        // Runs after any refresh, and also for a null or unlisted type such as a ranked match
        // reward, which skips refreshing.
        yield return base.StartCoroutine(base.ProcessAcceptedMessage(message));
    }

    protected override IEnumerator ProcessNewMessage(ServerMessage message)
    {
        // Data must be non-null here. A non-empty goal id hides the message, and the base call
        // still processes it.
        if (!string.IsNullOrEmpty(message.Data.GoalId))
        {
            message.Hidden = true;
        }
        return base.ProcessNewMessage(message);
    }
}
