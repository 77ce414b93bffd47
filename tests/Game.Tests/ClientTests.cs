/*
 * Tests the game's REST clients, found through the registry, against the backend the base class
 * starts. Each test first logs in as a new guest. One test reads the account back. One earns coins
 * through a goal update, buys a pack, opens it and checks where its cards land. One buys with no
 * coins and expects an error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Collection;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.Pack;
using OBDALIA.Renrevel.Purchase;
using Xunit;

/// <summary>The game's REST clients against the backend's stand-in.</summary>
public class ClientTests : BackendTest
{
    const string FirstWin = "9a3f6b2d-0001-4c8e-a1b5-3e7d9f2c4a60"; // achievement: one ranked win, 100 coins
    const string ClassicPack = "3e2a7c51-5b0d-4c8e-9a61-2f7d0b4c9e13";

    [Fact]
    public void GuestLogsInThenReadsItsAccountBack()
    {
        var account = LogIn();
        Assert.False(string.IsNullOrEmpty(account.AuthToken));
        var me = Call<AccountResponse<Account>>((ok, fail) => Registry.Find<IAccountClient<Account, Peer>>().GetAccount(ok, fail)).Account;
        Assert.Equal(account.Id, me.Id);
        Assert.True(me.HasProvider(ProviderType.RENREVEL));
    }

    [Fact]
    public void CoinsBuyAPackWhoseCardsGoToTheDefaultCollectionWhenOpened()
    {
        LogIn();
        var purchases = Registry.Find<IPurchaseClient<CardPack>>();
        var packs = Registry.Find<IPackClient<CardPack, CardReference>>();
        var accounts = Registry.Find<IAccountClient<Account, Peer>>();
        // This goal update earns the coins the pack costs; without it the purchase fails, as the
        // last test shows.
        Call<GoalResponse>((ok, fail) => Registry.Find<IGoalClient>().UpdateGoalProgress(FirstWin, new Dictionary<string, int> { ["match:ranked:win"] = 1 }, true, false, ok, fail));
        var coins = Call<AccountResponse<Account>>((ok, fail) => accounts.GetAccount(ok, fail)).Account.Currencies.Common;

        Call<PurchaseResponse<CardPack>>((ok, fail) => purchases.PurchaseProduct(ClassicPack, null, 1, ok, fail));
        // The purchase must take exactly 100 common coins, measured as the drop between two
        // account reads.
        Assert.Equal(coins - 100, Call<AccountResponse<Account>>((ok, fail) => accounts.GetAccount(ok, fail)).Account.Currencies.Common);
        var pack = Call<PacksResponse<CardPack>>((ok, fail) => packs.GetPacks(0, 20, ok, fail)).Packs.Single();

        var opened = Call<PackContentsResponse<CardPack, CardReference>>((ok, fail) => packs.OpenPack(pack.Id, ok, fail));
        Assert.NotEmpty(opened.CardInstances);
        var collections = Call<CollectionsResponse<CardCollection, CardCollectionProps, CardReference>>((ok, fail) =>
            Registry.Find<ICollectionClient<CardCollection, CardCollectionProps, CardReference>>().GetCollections(ok, fail)).Collections;
        var owned = collections.Single(c => c.Name == CardCollection.DEFAULT).CardReferences.Select(r => r.Id);
        // Assert.Subset takes the superset first: every opened card id must be among the default
        // collection's ids.
        Assert.Subset(owned.ToHashSet(), opened.CardInstances.Select(r => r.Id).ToHashSet());
    }

    [Fact]
    public void APurchaseWithTooFewCoinsFailsWithAnError()
    {
        LogIn();
        APIError error = null;
        // The success callback does nothing; the error is caught here rather than through Call,
        // which would fail the test on it.
        var call = Registry.Find<IPurchaseClient<CardPack>>().PurchaseProduct(ClassicPack, null, 1, r => { }, e => error = e);
        RunUntil(() => call.Done);
        Assert.True(call.HasError);
        Assert.NotEqual(HttpStatusCode.OK, error.StatusCode);
        Assert.Contains("coins", error.Message);
    }
}
