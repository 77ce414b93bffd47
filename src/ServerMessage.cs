/*
 * Holds one inbox message read from JSON, with keys mapped through JsonFx JsonName attributes, and
 * derives its display text from the Type string. Icon, Message and Title each build their own
 * string-to-index table from the Type strings on every get and switch on the index. Unknown or
 * null types fall back to empty strings or the raw text. Data carries the type-specific payload: a
 * marketplace offer, quest and goal ids, a goal reward and pack names.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using OBDALIA.Renrevel.Goals;

public class ServerMessage
{
    /// <summary>
    /// Raw body from the JSON "text" key; Message starts from this value and may extend or replace
    /// it.
    /// </summary>
    [JsonName("text")]
    protected string _text;
    /// <summary>
    /// Type strings the server sends. The display properties below match these as separate
    /// literals, so editing a constant here does not change what they recognise.
    /// </summary>
    public const string MESSAGE_TYPE_MATCH_REWARD = "reward:ranked_match";
    public const string MESSAGE_TYPE_CSR = "communication:csr";
    public const string MESSAGE_TYPE_ITEM_SOLD = "marketplace:item:sold";
    public const string MESSAGE_TYPE_ITEM_PURCHASED = "marketplace:item:purchased";
    public const string MESSAGE_TYPE_ITEM_CANCELED = "marketplace:item:canceled";
    public const string MESSAGE_TYPE_DAILY_QUEST_REWARD = "reward:daily_quest";
    public const string MESSAGE_TYPE_LEAGUE_CHALLENGE_REWARD = "reward:league_challenge";
    public const string MESSAGE_TYPE_SEASON_REWARD = "reward:season";
    public const string MESSAGE_TYPE_ARENA_REWARD = "reward:arena";
    public const string MESSAGE_TYPE_ACHIEVEMENT_REWARD = "reward:achievement";

    public string Id { get; protected set; }

    public DateTime CreatedAt { get; protected set; }

    public string Type { get; protected set; }

    public bool Hidden { get; set; }

    /// <summary>
    /// Icon name chosen by Type; the three marketplace types share "Marketplace". A null or
    /// unlisted Type, such as "reward:season" or "reward:arena", returns an empty string.
    /// </summary>
    public string Icon
    {
        get
        {
            string iconPath = string.Empty;
            string type = this.Type;
            if (type != null)
            {
                // Capacity 8 matches the eight entries; the table is rebuilt on every call.
                Dictionary<string, int> dictionary = new Dictionary<string, int>(8);
                dictionary.Add("communication:csr", 0);
                dictionary.Add("marketplace:item:purchased", 1);
                dictionary.Add("marketplace:item:sold", 1);
                dictionary.Add("marketplace:item:canceled", 1);
                dictionary.Add("reward:daily_quest", 2);
                dictionary.Add("reward:league_challenge", 3);
                dictionary.Add("reward:ranked_match", 4);
                dictionary.Add("reward:achievement", 5);

                int index;
                if (dictionary.TryGetValue(type, out index))
                {
                    switch (index)
                    {
                        case 0:
                            iconPath = "CSR";
                            break;
                        case 1:
                            iconPath = "Marketplace";
                            break;
                        case 2:
                            iconPath = "DailyQuest";
                            break;
                        case 3:
                            iconPath = "LeagueChallengeReward";
                            break;
                        case 4:
                            iconPath = "RankedMatchReward";
                            break;
                        case 5:
                            iconPath = "AchievementReward";
                            break;
                    }
                }
            }
            return iconPath;
        }
    }

    /// <summary>
    /// Display body built from _text. Purchases and sales append card id and price from Data.Offer,
    /// cancellations append only the card id, CSR and daily quest keep the text as is, and the
    /// other three rewards replace it with a fixed sentence. For example, a "marketplace:item:sold"
    /// message with text "Done", CardId 12 and Amount 300 gives "Done\nCard Id: 12\nPrice: 300".
    /// </summary>
    public string Message
    {
        get
        {
            string message = this._text;
            string type = this.Type;
            if (type != null)
            {
                // Purchased and sold share index 1 and get the same suffix, while canceled gets
                // index 2 and omits the price.
                Dictionary<string, int> dictionary = new Dictionary<string, int>(8);
                dictionary.Add("communication:csr", 0);
                dictionary.Add("marketplace:item:purchased", 1);
                dictionary.Add("marketplace:item:sold", 1);
                dictionary.Add("marketplace:item:canceled", 2);
                dictionary.Add("reward:daily_quest", 3);
                dictionary.Add("reward:league_challenge", 4);
                dictionary.Add("reward:ranked_match", 5);
                dictionary.Add("reward:achievement", 6);

                int index;
                if (dictionary.TryGetValue(type, out index))
                {
                    switch (index)
                    {
                        // The marketplace cases read Data.Offer, so for those types both Data and
                        // Offer must be set, or this getter throws a NullReferenceException.
                        case 1:
                            message += string.Format("\nCard Id: {0}\nPrice: {1}", this.Data.Offer.CardId, this.Data.Offer.Amount);
                            break;
                        case 2:
                            message += string.Format("\nCard Id: {0}", this.Data.Offer.CardId);
                            break;
                        // Daily quest keeps _text unchanged, as does CSR, which has no case at
                        // all.
                        case 3:
                            break;
                        case 4:
                            message = "A reward from a completed challenge is waiting for you.";
                            break;
                        case 5:
                            message = "A reward from a ranked match is waiting for you.";
                            break;
                        case 6:
                            message = "A reward from an achievement is waiting for you.";
                            break;
                    }
                }
            }
            return message;
        }
    }

    /// <summary>
    /// Unlike Icon and Message, every listed type has its own index and its own fixed title. A null
    /// or unlisted Type returns an empty string.
    /// </summary>
    public string Title
    {
        get
        {
            string title = string.Empty;
            string type = this.Type;
            if (type != null)
            {
                Dictionary<string, int> dictionary = new Dictionary<string, int>(8);
                dictionary.Add("communication:csr", 0);
                dictionary.Add("marketplace:item:purchased", 1);
                dictionary.Add("marketplace:item:sold", 2);
                dictionary.Add("marketplace:item:canceled", 3);
                dictionary.Add("reward:daily_quest", 4);
                dictionary.Add("reward:league_challenge", 5);
                dictionary.Add("reward:ranked_match", 6);
                dictionary.Add("reward:achievement", 7);

                int index;
                if (dictionary.TryGetValue(type, out index))
                {
                    switch (index)
                    {
                        case 0:
                            title = "Customer Service";
                            break;
                        case 1:
                            title = "Marketplace Purchase";
                            break;
                        case 2:
                            title = "Marketplace Sale";
                            break;
                        case 3:
                            title = "Marketplace Cancellation";
                            break;
                        case 4:
                            title = "Daily Quest Completed";
                            break;
                        case 5:
                            title = "League Challenge Reward";
                            break;
                        case 6:
                            title = "Ranked Match Reward";
                            break;
                        case 7:
                            title = "Achievement Reward";
                            break;
                    }
                }
            }
            return title;
        }
    }

    /// <summary>
    /// Type-specific payload. Which members are filled depends on Type, and the others stay at
    /// their defaults.
    /// </summary>
    public ServerMessageData Data { get; protected set; }

    public class ServerMessageData
    {
        public MarketOffer Offer { get; protected set; }

        public string QuestId { get; protected set; }

        /// <summary>
        /// Read from the JSON "goal" key. When it is non-empty, the inbox marks the message Hidden
        /// as it arrives.
        /// </summary>
        [JsonName("goal")]
        public string GoalId { get; protected set; }

        /// <summary>
        /// Milestone reward read from the JSON "reward" key.
        /// </summary>
        [JsonName("reward")]
        public GoalMilestone GoalReward { get; protected set; }

        public List<string> Packs { get; protected set; }
    }
}
