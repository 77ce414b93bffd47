/*
 * Loads the game's static data (cards, teams, goals, challenges and more) from JSON into
 * DataCache, and builds shuffled player and action decks for computer-controlled players. Each
 * data file is read from a downloaded copy stored gzip-compressed in PlayerPrefs when one exists,
 * and otherwise from the bundled Resources folder. Initialize fills the cache from what is already
 * on the device, then fetches a server metadata file and downloads any file whose key and value
 * pair has not been recorded yet. It then calls ConditionallyRefresh, which fills the cache again
 * only if a download succeeded, so fresh data is used in the same session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TC.AppConfig;
using JsonFx.Utils;
using TC.Data;
using OBDALIA.Renrevel.Goals;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Services;
using OBDALIA.ObjectRegistry;
using OBDALIA.Social;
using OBDALIA.Utils;
using UnityEngine;
using Achievement = OBDALIA.Social.Achievement;
using Logger = OBDALIA.Utils.Logger;
using OBDALIA.Contests;
using OBDALIA.MELTANIAEngine.Services;

public class StaticDataService : BaseService, IStaticDataService
{
    /// <summary>
    /// Resources subfolder for the bundled JSON files, so a file id of "teams" loads "Data/teams".
    /// </summary>
    private const string RESOURCE_FOLDER = "Data";

    public StaticDataService()
    {
    }

    public GameSettings GameSettings { get; private set; }

    public bool HasPendingData
    {
        get { return _hasPending; }
    }

    /// <summary>
    /// The cache is filled before the network request, so the bundled or previously downloaded data
    /// is usable even if the server cannot be reached.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        GameSettings = new GameSettings();

        OBDALIA.NBAEngine.Services.Services.Initialize(new ClientCardService());

        PopulateData();

        yield return StartCoroutine(LoadStaticDataFromServer());

        ConditionallyRefresh();
    }

    /// <summary>
    /// Re-reads every file only when LoadStaticDataFromServer stored new data, then clears the flag
    /// so repeated calls do nothing until the next download.
    /// </summary>
    public void ConditionallyRefresh()
    {
        if (_hasPending)
        {
            this.PopulateData();

            _hasPending = false;
        }
    }

    /// <summary>
    /// Prefix for the PlayerPrefs keys that hold the downloaded files; GetDataFile reads
    /// "download_" + id, so a downloaded file is used only if its metadata key equals a bundled
    /// file id such as "teams".
    /// </summary>
    private const string DL_PREPEND = "download_";
    /// <summary>
    /// PlayerPrefs key holding a JSON string array of "key.value" records for files already
    /// downloaded.
    /// </summary>
    private const string DL_RECORD = "downloads_hash";
    private bool _hasPending = false;

    /// <summary>
    /// The metadata JSON maps each file key to a value that is part of both the record and the file
    /// name. With key "teams" and value "v7", the record is "teams.v7" and the download is baseUrl
    /// + "teams.v7.json". If the metadata request fails, or it parses to null, nothing is
    /// downloaded or saved.
    /// </summary>
    private IEnumerator LoadStaticDataFromServer()
    {
        var activeConfig = ScriptableSingleton<AppSettings>.Instance.ActiveBuildConfig;

        var url = activeConfig.DirectAssetServer + ScriptableSingleton<AppSettings>.Instance.AppId.ToString() + "/metadata/metadata." + ScriptableSingleton<AppSettings>.Instance.DataVersion + ".json";

        var www = new WWW(url);
        yield return www;

        if (string.IsNullOrEmpty(www.error)) 
        {
            bool pending = false;
            List<string> pastDownloads;
            if (PlayerPrefs.HasKey(DL_RECORD))
            {
                var returnJson = PlayerPrefs.GetString(DL_RECORD);
                pastDownloads = JsonFxUtils.GetObjectFromJson<string[]>(returnJson).ToList();
            }
            else
            {
                pastDownloads = new List<string>();
            }
            
            var json = www.text;
            var urls = JsonFxUtils.GetObjectFromJson<Dictionary<string, string>>(json);

            if (urls != null)
            {
                var baseUrl = activeConfig.DirectAssetServer + ScriptableSingleton<AppSettings>.Instance.AppId.ToString() + "/data/";

                foreach (var entry in urls)
                {
                    var recordKey = entry.Key + "." + entry.Value;
                    // A key whose current value is already recorded is skipped, so each version of
                    // a file is fetched only once.
                    if (pastDownloads.Contains(recordKey)) continue;

                    url = baseUrl + entry.Key + "." + entry.Value + ".json";

                    var download = new WWW(url);
                    yield return download;

                    // A failed download is skipped without updating the record, so it is tried
                    // again the next time this runs.
                    if (string.IsNullOrEmpty(download.error))
                    {
                        var jsonData = download.text;
                        // The text is stored gzip-compressed under one key per file, so a newer
                        // version overwrites the older one.
                        jsonData = GZip.Compress(jsonData);

                        PlayerPrefs.SetString(DL_PREPEND + entry.Key, jsonData);

                        pending = true;

                        // find an remove pasts
                        var startsWith = entry.Key + ".";
                        // Drops earlier records for this key, for example "teams.v6" when
                        // "teams.v7" arrives, so the record list keeps one entry per key. The test
                        // is Contains, so it matches "teams." anywhere in a record.
                        bool Filter(string x)
                        {
                            return x.Contains(startsWith);
                        }

                        pastDownloads.RemoveAll(Filter);
                        pastDownloads.Add(recordKey);
                    }
                }

                // The record is written and PlayerPrefs saved only when at least one file was
                // stored.
                if(pending)
                {
                    _hasPending = true;
                    var recordJson = JsonFxUtils.GetJsonString(pastDownloads.ToArray(), false, true);
                    PlayerPrefs.SetString(DL_RECORD, recordJson);
                    PlayerPrefs.Save();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first cached team whose Abbreviation equals the argument, or null when none
    /// matches.
    /// </summary>
    public Team FindTeam(string teamAbbreviation)
    {
        var cache = DataCache.Find<Team>();

        var terms = cache.ToArray();
        var team = terms.FirstOrDefault(x => x.Abbreviation == teamAbbreviation);

        return team;
    }

    /// <summary>
    /// Passing no player ids means the player deck is always taken from the difficulty tier of the
    /// given or randomly picked team.
    /// </summary>
    public void PopulateAIPlayer(GamePlayer gamePlayer, int difficulty, string teamId = null)
    {
        PopulateAIPlayer(gamePlayer, difficulty, null, teamId);
    }

    /// <summary>
    /// Gives gamePlayer a shuffled player-card deck and a shuffled action-card deck. Explicit
    /// player ids are used only if every one is in the PlayerCard cache; otherwise the team's
    /// roster from the tier matching the difficulty is used.
    /// </summary>
    public void PopulateAIPlayer(GamePlayer gamePlayer, int difficulty, string[] playerIds, string teamId = null)
    {
        var teamActionCards = new List<PlayerCardInstance>();
        var playerCardCache = DataCache.Find<PlayerCard>().ToArray();

        var buildDeck = playerIds == null || playerIds.Length == 0 ;

        if (!buildDeck)
        {
            // verify we have the player in library
            foreach (var playerId in playerIds)
            {
                var pc = playerCardCache.FirstOrDefault(x => x.Id == playerId.ToString());

                if (pc == null)
                {
                    buildDeck = true;
                    break;
                }
            }
        }

        // With no team given, a random team from the Team cache is used, and its Abbreviation
        // becomes the deck's TeamId.
        if (string.IsNullOrEmpty(teamId))
        {
            Team[] teams = DataCache.Find<Team>().ToArray();
            System.Random rand = new System.Random();

            var randomTeam = teams[rand.Next(0, teams.Length)];
            teamId = randomTeam.Abbreviation;
        }

        if (buildDeck && !string.IsNullOrEmpty(teamId))
        {
            // Difficulty is clamped only when building from a tier; for example 5 becomes 3 and 0
            // becomes 1.
            difficulty = Mathf.Clamp(difficulty, 1, 3);
            var tiers = DataCache.Find<TieredTeams>();
            var tier = tiers.ToList().FirstOrDefault(x => x.Difficulty == difficulty);

            if (tier == null)
            {
                throw new Exception("Not tier found for Difficulty " + difficulty);
            }

            // Uses the Players of the first team in that tier whose Abbreviation equals teamId.
            playerIds = tier.Teams.FirstOrDefault(x => x.Abbreviation == teamId).Players;
        }
        else if (buildDeck && string.IsNullOrEmpty(teamId))
        {
            throw new Exception("No team id specified to construct player deck");
        }

        // Each player card gets its own instance with a new GUID. An id not in the cache throws,
        // which can only happen here for ids that came from a tier.
        foreach (var playerId in playerIds)
        {
            var playerCard = playerCardCache.FirstOrDefault(x => x.Id == playerId.ToString());
            if (playerCard == null)
            {
                throw new Exception("Don't have it! " + playerId);
            }

            var cardInstance = new PlayerCardInstance
            {
                Id = Guid.NewGuid().ToString(),
                CardIds = new string[] { playerCard.Id }
            };

            teamActionCards.Add(cardInstance);
        }

        var playerCards = teamActionCards.ToArray();
        Shuffle(playerCards);

        var playerCardDeck = new PlayerCardDeck
        {
            Items = playerCards.ToList(),
            TeamId = teamId
        };

        // The player deck is added before the action cards are chosen.
        gamePlayer.AddPlayerDeck(playerCardDeck);

        var actionCards = DataCache.Find<ActionCard>().ToArray();
        // Shuffling first makes the greedy pass below pick a random set of action cards.
        Shuffle(actionCards);

        // find 12 cards under cost of 25 and divide them evenly between run and pass
        var chosenCards = new List<ActionCard>();
        var totalCost = 0;
        var maxCost = int.MaxValue;
        var passCount = 0;
        var runCount = 0;

        // Chance that a card of a type already holding 6 cards replaces a weaker card: 5%, 50% or
        // 90% for difficulty 1, 2 or 3. Any other difficulty, possible when explicit ids skipped
        // the clamp, leaves it at 0.
        float upgrade = 0;

        switch (difficulty)
        {
            case 1:
                upgrade = 0.05f;
                break;
            case 2:
                upgrade = 0.5f;
                break;
            case 3:
                upgrade = 0.9f;
                break;
        }

        for (var i = 0; i < actionCards.Length; i++)
        {
            var next = actionCards[i];

            // Accepts a Pass or Run card while its type has fewer than 6 cards and the running
            // cost stays at or under 25. If the chosen cards cost 24, a card costing 2 is rejected
            // because 26 exceeds 25. maxCost is still int.MaxValue on this pass, so it sets no
            // limit yet.
            if ((next.PlayType == PlayType.Pass && passCount < 6) || (next.PlayType == PlayType.Run && runCount < 6))
            {
                if (next.Cost < maxCost && totalCost + next.Cost <= 25)
                {
                    totalCost += next.Cost;
                    chosenCards.Add(next);
                    if (next.PlayType == PlayType.Pass)
                    {
                        passCount++;
                    }
                    if (next.PlayType == PlayType.Run)
                    {
                        runCount++;
                    }
                }
            }
            else
            {
                // A card of a full type, or of any type other than Pass or Run, lands here. It
                // replaces the first chosen card of the same type and equal cost whose GetRating
                // is lower, so the cost total and the counts do not change.
                if (UnityEngine.Random.value <= upgrade)
                {
                      var dupe = chosenCards.FirstOrDefault(x => x.Id == next.Id);
                    if (dupe == null)
                    {

                        var replace = chosenCards.Where(x => x.PlayType == next.PlayType && x.Cost == next.Cost && x.GetRating() < next.GetRating()).ToArray();
                        if (replace.Length > 0)
                        {
                            chosenCards.Remove(replace[0]);
                            chosenCards.Add(next);
                        }
                    }
                }
            }
        }

        // While fewer than 12 cards are chosen, the most expensive one is dropped and its cost
        // refunded. maxCost becomes its cost, and the card list is scanned again. With a total of
        // 25 after dropping a 5-cost card, the total falls to 20 and only cards costing under 5
        // can be added. This pass also skips cards already chosen.
        while (chosenCards.Count < 12)
        {
            chosenCards.Sort(delegate (ActionCard x, ActionCard y)
            {
                return y.Cost.CompareTo(x.Cost);
            });

            maxCost = chosenCards[0].Cost;

            totalCost -= chosenCards[0].Cost;

            if (chosenCards[0].PlayType == PlayType.Run)
            {
                runCount--;
            }
            if (chosenCards[0].PlayType == PlayType.Pass)
            {
                passCount--;
            }

            chosenCards.RemoveAt(0);

            for (var i = 0; i < actionCards.Length; i++)
            {
                var next = actionCards[i];

                // Stops adding as soon as 12 cards are chosen, even in the middle of the scan.
                if (chosenCards.Count >= 12)
                {
                    break;
                }

                if ((next.PlayType == PlayType.Pass && passCount < 6) || (next.PlayType == PlayType.Run && runCount < 6))
                {
                    if (next.Cost < maxCost && totalCost + next.Cost <= 25 && chosenCards.All(x => x.Id != next.Id))
                    {
                        totalCost += next.Cost;
                        chosenCards.Add(next);
                        if (next.PlayType == PlayType.Pass)
                        {
                            passCount++;
                        }
                        if (next.PlayType == PlayType.Run)
                        {
                            runCount++;
                        }
                    }
                }
                else
                {
                    if (UnityEngine.Random.value <= upgrade)
                    {
                        var dupe = chosenCards.FirstOrDefault(x => x.Id == next.Id);
                        if (dupe == null)
                        {
                            var replace = chosenCards.Where(x => x.PlayType == next.PlayType && x.Cost == next.Cost && x.GetRating() < next.GetRating()).ToArray();
                            if (replace.Length > 0)
                            {
                                chosenCards.Remove(replace[0]);
                                chosenCards.Add(next);
                            }
                        }
                    }
                }
            }
        }

        // Each chosen card becomes an instance with a new GUID, and the result is shuffled again
        // so the deck order does not follow the selection order.
        var teamActionCards2 = new List<ActionCardInstance>();

        foreach (var card in chosenCards)
        {
            var cardInstance = new ActionCardInstance
            {
                Id = Guid.NewGuid().ToString(),
                CardIds = new string[] { card.Id }
            };

            teamActionCards2.Add(cardInstance);
        }

        var actionCards2 = teamActionCards2.ToArray();
        Shuffle(actionCards2);

        var actionCardDeck = new ActionCardDeck
        {
            Items = actionCards2.ToList()
        };

        gamePlayer.AddActionDeck(actionCardDeck);
    }

    /// <summary>
    /// All files are read before any cache type is cleared, so if reading throws, for example when
    /// a file is missing and ToList gets null, the existing cache entries stay in place. The Card
    /// cache holds the player and action cards together, as their base type.
    /// </summary>
    protected void PopulateData()
    {
        Logger.Log("Populating Static Data");

        var cardCache = new List<Card>();
        var playerCards = this.GetDataFile<PlayerCard[]>("2016_players", RESOURCE_FOLDER, false).ToList();
        var actionCards = this.GetDataFile<ActionCard[]>("action_cards", RESOURCE_FOLDER, false).ToList();
        var rarityColors = this.GetDataFile<RarityColor[]>("rarityColors", RESOURCE_FOLDER, false).ToList();
        var products = this.GetDataFile<Product[]>("products", RESOURCE_FOLDER, false).ToList();
        var teams = this.GetDataFile<Team[]>("teams", RESOURCE_FOLDER, false).ToList();
        // Progressions and team logo sizes pass localOnly, so they always come from the bundled
        // files and never from downloads.
        var pvpProgressions = this.GetDataFile<PvpProgression[]>("progressions", RESOURCE_FOLDER, true).ToList();
        var goals = this.GetDataFile<GoalData>("goals", RESOURCE_FOLDER, false).Goals.ToList();
        var achievements = this.GetDataFile<Achievement[]>("achievements", RESOURCE_FOLDER, false).ToList();
        var dailyChallenges = this.GetDataFile<DailyChallenge[]>("daily_challenges", RESOURCE_FOLDER, false).ToList();
        var leagueChallenges = this.GetDataFile<LeagueChallenge.Schedule[]>("league_challenges", RESOURCE_FOLDER, false).ToList();
        var draftModels = this.GetDataFile<ArenaSession.Draft.Model[]>("draft_models", RESOURCE_FOLDER, false).ToList();
        var teamImages = this.GetDataFile<TeamImage[]>("team_logo_sizes", RESOURCE_FOLDER, true).ToList();

        List<TieredTeams> tieredTeams = new List<TieredTeams>();

        var tt1 = this.GetDataFile<TieredTeams[]>("teams_level_1", RESOURCE_FOLDER, false);
        var tt2 = this.GetDataFile<TieredTeams[]>("teams_level_2", RESOURCE_FOLDER, false);
        var tt3 = this.GetDataFile<TieredTeams[]>("teams_level_3", RESOURCE_FOLDER, false);

        // The three tier files are joined into one list; PopulateAIPlayer finds a tier by its
        // Difficulty field, not by which file it came from.
        tieredTeams = tieredTeams.Concat(tt1).Concat(tt2).Concat(tt3).ToList();

        cardCache.AddRange(playerCards.Select(x => (Card)x));
        cardCache.AddRange(actionCards.Select(x => (Card)x));

        var abilities = this.GetDataFile<Ability[]>("abilities", RESOURCE_FOLDER, false).ToList();
        var cardSeriesWrapper = this.GetDataFile<CardSeriesWrapper>("card_series", RESOURCE_FOLDER, false);

        DataCache.Clear<Card>();
        DataCache.Clear<PlayerCard>();
        DataCache.Clear<ActionCard>();
        DataCache.Clear<RarityColor>();
        DataCache.Clear<Ability>();
        DataCache.Clear<Product>();
        DataCache.Clear<Team>();
        DataCache.Clear<PvpProgression>();
        DataCache.Clear<Goal>();
        DataCache.Clear<Achievement>();
        DataCache.Clear<DailyChallenge>();
        DataCache.Clear<LeagueChallenge.Schedule>();
        DataCache.Clear<ArenaSession.Draft.Model>();
        DataCache.Clear<TieredTeams>();
        DataCache.Clear<CardSeries>();
        DataCache.Clear<TeamImage>();

        DataCache.Add(cardCache);
        DataCache.Add(playerCards);
        DataCache.Add(actionCards);
        DataCache.Add(rarityColors);
        DataCache.Add(abilities);
        DataCache.Add(products);
        DataCache.Add(teams);
        DataCache.Add(pvpProgressions);
        DataCache.Add(goals);
        DataCache.Add(achievements);
        DataCache.Add(dailyChallenges);
        DataCache.Add(leagueChallenges);
        DataCache.Add(draftModels);
        DataCache.Add(tieredTeams);
        // Card series are stored in the cache, not the wrapper object around them.
        DataCache.Add(cardSeriesWrapper.CardSeries);
        DataCache.Add(teamImages);

        Logger.Log("Static Data Loaded");
    }

    private Dictionary<string, object> ToHash(object obj)
    {
        // Returns null when obj is not a string-to-object dictionary, since As uses an "as" cast.
        return As<Dictionary<string, object>>(obj);
    }

    private T As<T>(object obj)
        where T : class
    {
        return obj as T;
    }

    /// <summary>
    /// Returns the parsed file of type T, or null. The outer catch logs any exception and returns
    /// whatever was parsed so far.
    /// </summary>
    private T GetDataFile<T>(string id, string resourceFolder, bool localOnly) where T : class
    {
        T output = null;

        try
        {
            // The downloaded copy is ignored when localOnly is true or the admin setting
            // "use_local_data" is set.
            if (!localOnly && !AdminSettings.IsSet("use_local_data"))
            {
                // try downloaded data
                var gzip = PlayerPrefs.GetString(DL_PREPEND + id);
                if (!string.IsNullOrEmpty(gzip))
                {
                    // A corrupt download is logged and ignored here, so loading still falls back
                    // to the bundled file below.
                    try
                    {
                        var data = GZip.Decompress(gzip);
                        output = JsonFxUtils.GetObjectFromJson<T>(data);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }

            // Falls back to the bundled file when there is no downloaded copy, it failed to load,
            // or it parsed to null. If both are missing, or the bundled file throws, the result is
            // null and the caller gets it.
            if (output == null)
            {
                var textAsset = (TextAsset)Resources.Load(resourceFolder + "/" + id, typeof(TextAsset));
                if (textAsset != null)
                {
                    var json = textAsset.text;
                    output = JsonFxUtils.GetObjectFromJson<T>(json);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return output;
    }

    /// <summary>
    /// Loads numbered files rootName_0001, rootName_0002 and so on ("D4" formats 1 as "0001"),
    /// stopping at the first number that returns null. A gap in the numbering therefore ends the
    /// scan. Returns null rather than an empty list when even the first file is missing.
    /// </summary>
    protected List<T> GetDataFiles<T>(string rootName, string resourceFolder, bool localOnly = false) where T : class
    {
        var output = new List<T>();

        T data = null;
        var index = 0;

        do
        {
            ++index;
            data = this.GetDataFile<T>(rootName + "_" + index.ToString("D4"), resourceFolder, localOnly);
            if (data != null)
            {
                output.Add(data);
            }
        } while (data != null);

        if (output.Count > 0)
        {
            return output;
        }

        return null;
    }

    /// <summary>
    /// Swaps each position with one chosen strictly after it (j ranges from i + 1 to Length - 1),
    /// so every element leaves its starting position. For two items they are always swapped. Arrays
    /// of length 0 or 1 are left unchanged.
    /// </summary>
    void Shuffle<T>(T[] cards)
    {
        System.Random rand = new System.Random();

        for (int i = 0; i < cards.Length - 1; i++)
        {
            int j = rand.Next(i + 1, cards.Length);

            var tmp = cards[j];
            cards[j] = cards[i];
            cards[i] = tmp;
        }
    }
}

/// <summary>
/// Created fresh by Initialize and exposed through StaticDataService.GameSettings.
/// </summary>
public class GameSettings
{
    public GameSettings()
    {
        
    }
}

/// <summary>
/// One rank entry read from the bundled "progressions" file and stored in DataCache.
/// </summary>
public class PvpProgression : IIdReferenceable, IDataObject
{
    public string Id { get; set; }

    public bool CanBeDemoted { get; set; }
    public int Rank { get; set; }
    public int Stars { get; set; }
    public string Title { get; set; }
}
/// <summary>
/// One difficulty level's teams, loaded from the teams_level files. PopulateAIPlayer takes the
/// first entry with a matching Difficulty and reads a team's Players from its Teams.
/// </summary>
public class TieredTeams : IIdReferenceable, IDataObject
{
    public string Id { get; set; }
    public int Difficulty { get; set; }
    public TieredTeam[] Teams { get; set; }
}
