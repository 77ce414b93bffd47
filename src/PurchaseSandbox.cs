/*
 * A test driver for buying a product and checking inventory. Start waits each frame until
 * authentication succeeds and only then wires the purchase button. Each press runs a coroutine
 * that buys one fixed product and logs either the returned currencies and pack statuses or an
 * error. It then refreshes packs and logs how many unopened packs the first inventory entry holds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreExtensions;
using OBDALIA.Renrevel;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.Contests;

public class PurchaseSandbox : MonoBehaviour, IObjectRegistryClient
{
	/// <summary>
	/// All four services are filled by InjectObjectRegistryDependencies in Awake.
	/// </summary>
	[ObjectRegistryDependency]
	protected IAuthenticationService _authService;

	[ObjectRegistryDependency]
	protected IAccountService _accountService;

	[ObjectRegistryDependency]
	protected IStoreService _storeService;

	[ObjectRegistryDependency]
	protected IInventoryService _inventoryService;

	public Button PurchaseButton;

	public void Awake()
	{
		this.InjectObjectRegistryDependencies();
	}

	private IEnumerator Start()
	{
		while (_authService.AuthStatus != AuthenticationStatus.SUCCESS)
		{
			yield return null;
		}

		PurchaseButton.onClick.AddListener(OnPurchase);
	}

	private void OnPurchase()
	{
		StartCoroutine(PurchasePackTest());
	}

	private IEnumerator PurchasePackTest()
	{
		Debug.Log("Making purchase...");
		Product product = _storeService.GetProduct("c799c98b-8631-4093-962f-9c21bfb604b4");
		var purchaseOp = _storeService.Purchase(product, null);
		yield return this.WaitFor(purchaseOp);

		// A null result and any status other than SUCCESSFUL are both reported as failure, and the
		// pack refresh below still runs either way.
		if (purchaseOp.Value == null || purchaseOp.Value.Status != PurchaseStatus.SUCCESSFUL)
		{
			Debug.LogError("Product purchase failed");
		}
		else
		{
			Debug.Log("Response:");

			// Currencies can be null here, so it is checked before the loop.
			if (purchaseOp.Value.Result.Currencies != null)
			{
				foreach (var currency in purchaseOp.Value.Result.Currencies)
				{
					Debug.Log(string.Format("Currency {0}: {1}", currency.Key, currency.Value.ToString()));
				}
			}

			foreach (var pack in purchaseOp.Value.Result.Packs)
			{
                Debug.Log(string.Format("ID: {0}, Status: {1}", pack.Id, pack.Status.ToString ()));
			}
		}

		Debug.Log("Refreshing inventory...");
		yield return this.WaitFor(_inventoryService.RefreshPacks());

		CardPack[] packs = _inventoryService.CardPacks.First().Value;

		Debug.Log("Done. Unopened packs: " + packs.Length);
	}

	private void OnError(APIError error)
	{
		Debug.Log(error.Message);
	}
}
