/*
 * Waits one frame at a time until authentication succeeds, then walks every peer of every provider
 * in the account service's friend accounts. Dependencies are injected in Awake, so they are set
 * before the Start coroutine reads them.
 */
using System.Collections;
using System.Collections.Generic;

using OBDALIA.Renrevel.Account;
using OBDALIA.ObjectRegistry;

using UnityEngine;

using Newtonsoft.Json;

public class FriendTest : MonoBehaviour, IObjectRegistryClient
{
	[ObjectRegistryDependency]
	protected IPresenceService _presenceService;

	[ObjectRegistryDependency]
	protected IAccountService _accountService;

	[ObjectRegistryDependency]
	protected IAuthenticationService _authService;

	public void Awake()
	{
		this.InjectObjectRegistryDependencies();
	}

	public IEnumerator Start()
	{
		while (_authService.AuthStatus != AuthenticationStatus.SUCCESS)
		{
			yield return null;
		}

		foreach (KeyValuePair<ProviderType, Peer[]> kv in _accountService.FriendAccounts)
		{
			foreach (Peer peer in kv.Value)
			{
			}
		}
	}
}
