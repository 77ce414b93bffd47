/*
 * Exercises the main menu's store, currency purchase, settings, inbox, daily quest and achievement
 * flows, starting each test from the game's start as a guest whose tutorial is done. Coins come
 * from one source only: reporting the FirstWin goal to the server. Tests report it either before
 * start, through StartPastTheTutorial's argument, or during play, and then check the coin count on
 * screen and on the server. Server state is read back through the registered clients with Call,
 * while the UI is driven by Click and checked with Shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.Market;
using OBDALIA.Renrevel.Message;
using OBDALIA.Renrevel.Purchase;
using UnityEngine;
using Xunit;

/// <summary>The main menu's jobs, played from the game's start by a returning guest whose tutorial is done.</summary>
public class MainMenuTests : BackendTest
{
    const string FirstWin = "9a3f6b2d-0001-4c8e-a1b5-3e7d9f2c4a60"; // achievement: one ranked win, 100 coins

    /// <summary>
    /// Reports one ranked win toward the FirstWin goal through the goal client and blocks until the
    /// server answers.
    /// </summary>
    static void EarnFirstWin() => Call<GoalResponse>((ok, fail) =>
        Registry.Find<IGoalClient>().UpdateGoalProgress(FirstWin, new Dictionary<string, int> { ["match:ranked:win"] = 1 }, true, false, ok, fail));

    [Fact]
    public void TheStoreAsksForCoinsFirstThenSellsAPackForCoinsEarned()
    {
        StartPastTheTutorial();
        Click("StoreButton");
        Shows("CLASSIC PACK");
        Click("BuyButton");
        Shows("NOT ENOUGH COINS");
        Click("OKButton");
        Shows("Button350");
        Click("BackButton");
        Click("ButtonDismiss");
        // Waits for the store to close before coins are earned, so the second visit opens a store
        // that reads the new balance.
        RunUntil(() => !Engine.Screen().Contains("CLASSIC PACK"));

        EarnFirstWin();
        Click("StoreButton");
        // The earned goal pays 100 coins. The pack then costs all of them: 100 − 100 = 0 on the
        // menu.
        Shows("CurrencyBalanceLabel \"100\"");
        Click("BuyButton");
        Shows("SUCCESS");
        Shows("PacksCount \"01\"");
        Assert.Contains("CurrencyCount \"0\"", Engine.Screen());
    }

    [Fact]
    public void BuyingCoinsFailsAsTheBillingServiceAnswersUnpaid()
    {
        StartPastTheTutorial();
        Click("CurrencyButton");
        Shows("Button350");
        Click("Button350");
        Shows("Confirm Purchase");
        Click("YesButton");
        Shows("Purchase Failed");
        Assert.Contains("CurrencyCount \"0\"", Engine.Screen());
        // The failed purchase adds nothing: the balance is 0 both on screen and on the server.
        Assert.Equal(0, Call<AccountResponse<Account>>((ok, fail) => Registry.Find<IAccountClient<Account, Peer>>().GetAccount(ok, fail)).Account.Currencies.Common);
    }

    [Fact]
    public void TheMusicVolumeSetInSettingsIsThereAtTheNextStart()
    {
        StartPastTheTutorial();
        Click("SettingsButton");
        Shows("MusicSlider");
        // Confirms that −10 is not already the slider's value, so finding it after the restart
        // proves it was stored.
        Assert.DoesNotContain("MusicSlider [slider -10]", Engine.Screen());
        Assert.True(Engine.Type("MusicSlider", "-10"));
        Click("DoneButton");
        RunUntil(() => !Engine.Screen().Contains("MusicSlider"));

        Restart();
        StartFromSplash();
        Click("SettingsButton");
        Shows("MusicSlider [slider -10]");
    }

    [Fact]
    public void FacebookSignInFailsAndAQueuedInboxMessageIsAcceptedOnTheServer()
    {
        var inbox = Registry.Find<IServerMessageClient<ServerMessage>>();
        // Before the start, the earned goal leaves exactly one message, since Single requires one,
        // and it is accepted on the server. The later inbox therefore holds only the message
        // created by the market cancellation.
        StartPastTheTutorial(() => { EarnFirstWin(); Call<MessageUpdateResponse>((ok, fail) => inbox.AcceptMessage(Call<MessagesResponse<ServerMessage>>(inbox.GetMessages).Messages.Single().Id, ok, fail)); });
        Shows("FriendsButton [button]");
        Click("FriendsButton");
        Shows("FacebookConnectButton");
        Click("FacebookConnectButton");
        Shows("AUTHENTICATION ERROR");
        Click("OKButton");
        RunUntil(() => !Engine.Screen().Contains("FacebookConnectButton"));

        var market = Registry.Find<IMarketClient<MarketOffer, MarketOfferData>>();
        // Placing a limit bid of 10 and cancelling it produces the Marketplace Cancellation
        // message that the inbox shows.
        var bid = Call<MarketOfferResponse<MarketOffer, MarketOfferData>>((ok, fail) => market.CreateBid("bos-01", MarketOrderType.LIMIT, 10, ok, fail)).Offer;
        Call<MarketOfferResponse<MarketOffer, MarketOfferData>>((ok, fail) => market.CancelOffer(bid.Id, ok, fail));
        Shows("InboxButton [button]");
        Click("InboxButton");
        Shows("1 MESSAGES");
        Click("MessageSection/ClickButton");
        Shows("Marketplace Cancellation");
        Click("InboxMessageRow(Clone)/ClickButton");
        Shows("Accept [button]");
        Click("Accept");
        // Polls the server until its message list is empty, which shows the Accept click reached
        // it.
        RunUntil(() => Call<MessagesResponse<ServerMessage>>((ok, fail) => Registry.Find<IServerMessageClient<ServerMessage>>().GetMessages(ok, fail)).Messages.Length == 0);
        Shows("CurrencyCount \"100\"");
    }

    [Fact]
    public void TheDailyQuestButtonShowsAPendingQuestRewardThenTodaysQuestWhichPaysOnlyOnceADay()
    {
        StartPastTheTutorial();
        Shows("DailyQuestButton [button]");
        var quests = Registry.Find<IDailyChallengeService>();
        // Single requires exactly one challenge today and exactly one milestone on its goal.
        var today = quests.CurrentChallenges.Single();
        var reward = today.Goal.Milestones.Single();
        // Games that meet today's quest (Warm Up: three matches), as the quest service sends on their stats to the goal service.
        var games = reward.Criteria.ToDictionary(c => c.Key, c => c.Value.Single().Value);
        var goals = Registry.Find<IGoalService>();
        Click("DailyQuestButton");
        Shows("CloseButton [button]");
        Assert.Contains($"TitleText \"{today.Name}\"", Engine.Screen());
        Click("CloseButton");

        // Reported straight to the goal service. The quest service then records one pending
        // reward, which the button shows.
        goals.UpdateProgress(today.Goal, games);
        RunUntil(() => quests.PendingRewards.Count == 1);
        Shows("DailyQuestButton [button]");
        Click("DailyQuestButton");
        RunUntil(() => UnityEngine.Object.FindObjectOfType<DailyChallengeGameEndView>() != null);
        // The screen's coin count equals the milestone's award because the account starts with
        // none.
        var coins = reward.Awards.Currencies.Common;
        Shows($"CurrencyCount \"{coins}\"");
        Assert.Contains($"TitleText \"{today.Name}\"", Engine.Screen());
        Assert.Contains($"RewardText \"X {coins}\"", Engine.Screen());
        Click("ClickCatcher");
        Shows("CloseButton [button]");
        Assert.Contains($"TitleText \"{today.Name}\"", Engine.Screen());
        Click("CloseButton");

        // The same games again that server day: the server refuses the quest's award.
        var refused = false;
        // Set when any failed call's URL carries the goal's id; with |=, a later unrelated failure
        // cannot clear the flag.
        Registry.Find<IServerConnection<ServerMessage>>().CallFailed += e => refused |= e.Url.Contains(today.Goal.Id);
        goals.UpdateProgress(today.Goal, games);
        // Stops at either outcome, refusal or a new reward, then requires that no reward is
        // pending.
        RunUntil(() => refused || quests.PendingRewards.Count > 0);
        Assert.Empty(quests.PendingRewards);
    }

    [Fact]
    public void AnAchievementRewardWaitingAtTheStartIsShownAndAccepted()
    {
        // Earned before start, so the reward message is waiting when the menu opens. Once it is
        // accepted, the coins show 100 and the server's inbox is empty.
        StartPastTheTutorial(EarnFirstWin);
        Shows("ACHIEVEMENT REWARD");
        Assert.Contains("Message \"First Win\"", Engine.Screen());
        Shows("CurrencyCount \"100\"");
        Assert.Empty(Call<MessagesResponse<ServerMessage>>((ok, fail) => Registry.Find<IServerMessageClient<ServerMessage>>().GetMessages(ok, fail)).Messages);
    }
}
