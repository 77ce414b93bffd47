using System.Collections.Generic;
using TC.AppConfig;
using TC.Data;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Pack;
using OBDALIA.Renrevel.Purchase;
using OBDALIA.ObjectRegistry;
using OBDALIA.Social;
using OBDALIA.Utils;
using static OBDALIA.Utils.Logger;
using UnityEngine;
using TC.StateStack;
using TC.Analytics;
using OBDALIA.Contests;
using CoreExtensions;

/// <summary>
/// Productographicish service
/// </summary>
public class StoreService : StoreService<Account, Product, MiscProductData, CardPack>, IStoreService {
	public const string STARTER_PLAYER_PACK_ID = "86077d7c-278a-4323-bb62-ddc170962bc5";
	public const string STARTER_ACTION_PACK_ID = "ac003eab-b46d-4b63-a3a7-610879c633dd";
	public const string STARTER_CURRENCY_PACK_ID = "cc1aad68-cae2-465d-82af-bc6346cbcb92";
	public const string STARTER_SEASON_ID = "df964a97-4ab4-474f-a61a-a0a22068aaa9";
	public const string STARTER_ARENA_SESSION_ID = "d087146c-8878-4b90-865c-22c939302537";

    #region Public Methods
		
	/// <summary>
	/// Purchase via direct API call, does not interact with iap clients
	/// </summary>
	/// <returns>The starter player pack.</returns>
	/// <param name="teamId">Team identifier.</param>
	public IAsyncOp<Purchase<CardPack>> PurchaseStarterPlayerPack( string teamId ) {
		// If the product is not loaded, this passes null into the purchase coroutine.
		var starterPlayerPack = GetProduct( STARTER_PLAYER_PACK_ID );
		// The team id is sent as "selected_id", so the server knows which team the starter players
		// are for.
		return this.AsyncOp<Purchase<CardPack>>( PurchaseProductCoroutine( starterPlayerPack, new Dictionary<string, string> { { "selected_id", teamId } } ) );
	}

	/// <summary>
	/// Purchase via direct API call, does not interact with iap clients
	/// </summary>
	/// <returns>The starter action pack.</returns>
	public IAsyncOp<Purchase<CardPack>> PurchaseStarterActionPack() {
		var pack = GetProduct( STARTER_ACTION_PACK_ID );
		// The action pack takes no team, so "default" is sent as the selection.
		return this.AsyncOp<Purchase<CardPack>>( PurchaseProductCoroutine( pack, new Dictionary<string, string> { { "selected_id", "default" } } ) );
	}
	
	/// <summary>
	/// Purchase via direct API call, does not interact with iap clients
	/// </summary>
	/// <returns>The starter currency pack.</returns>
	public IAsyncOp<Purchase<CardPack>> PurchaseStarterCurrencyPack() {
		var starterCurrencyPack = GetProduct( STARTER_CURRENCY_PACK_ID );
		// The currency pack sends no product data, so null is passed through.
		return this.AsyncOp<Purchase<CardPack>>( PurchaseProductCoroutine( starterCurrencyPack, null ) );
	}
	
    #endregion
}
