// Stand-in for the game's backend REST API (inventory/server.md §2-§4): accounts, collections, packs, purchases, goals, seasons, matches, market and inbox, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server;

sealed class ApiError : Exception
{
    public readonly int Status;
    public ApiError(int status, string message) : base(message) { Status = status; }
}

sealed class Api
{
    sealed class Account
    {
        public JObject J;
        public readonly List<JObject> Inbox = new List<JObject>(), Packs = new List<JObject>(), Seasons = new List<JObject>();
        public readonly List<Collection> Collections = new List<Collection>(); // [0] is "default"
        public readonly Dictionary<string, JObject> Goals = new Dictionary<string, JObject>();
        public readonly Dictionary<string, List<JObject>> SeasonMatches = new Dictionary<string, List<JObject>>();
        public readonly Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>(); // provider -> uids
    }

    sealed class Collection
    {
        public JObject J;
        public readonly List<string> Cards = new List<string>(); // card instance ids
    }

    sealed class Match
    {
        public JObject J, Game;
        public string Type, Winner;
        public readonly List<string> Deltas = new List<string>();
        public readonly TaskCompletionSource Paired = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    const int PackSize = 5, RegularMatches = 10, PlayoffRounds = 4, PlayoffQualifying = 6, PlayoffGames = 7;
    static readonly HashSet<string> Words = new HashSet<string> { "authenticate", "me", "accounts", "providers", "friends", "collections", "packs", "products",
        "purchases", "events", "goals", "scheduled_pves", "matches", "games", "actions", "deltas", "marketplace", "offers", "stats", "weekly_sales", "messages" };

    public TimeSpan MatchWait = TimeSpan.FromSeconds(10);
    readonly object _gate = new object();
    readonly Random _random = new Random();
    readonly Dictionary<string, JObject> _products, _goals, _cards;
    readonly List<string> _teams;
    readonly List<JObject> _progressions; // best rank last
    readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(), _tokens = new Dictionary<string, Account>();
    readonly Dictionary<string, JObject> _instances = new Dictionary<string, JObject>(), _offers = new Dictionary<string, JObject>();
    readonly Dictionary<string, Match> _matches = new Dictionary<string, Match>(), _games = new Dictionary<string, Match>();

    public Api(string dataDir)
    {
        JToken Load(string name) => Json.Parse(File.ReadAllText(Path.Combine(dataDir, name + ".json")));
        _products = ById(Load("products"));
        _goals = ById(Load("goals")["goals"]);
        _cards = ById(Load("2016_players").Concat(Load("action_cards")));
        _teams = Load("teams").Select(t => (string)t["abbreviation"]).ToList();
        _progressions = Load("progressions").Cast<JObject>().OrderByDescending(p => (int)p["rank"]).ToList();
    }

    public async Task<(int, string)> Handle(string verb, string action, NameValueCollection query, string token, string body)
    {
        var s = action.Trim('/').Split('/');
        var key = verb + " " + string.Join("/", s.Select(p => Words.Contains(p) ? p : "*"));
        var input = string.IsNullOrWhiteSpace(body) ? new JObject() : Json.Parse(body);
        Account a = null;
        try
        {
            if (key == "POST matches")
            {
                // The client keeps the match from this reply, so it is held until a second player pairs with it or, failing that, an AI takes the seat.
                Match m;
                bool hold;
                lock (_gate) { (m, hold) = NewMatch(a = Caller(token), input); }
                if (hold) await Task.WhenAny(m.Paired.Task, Task.Delay(MatchWait));
                lock (_gate)
                {
                    if ((bool)m.J["awaiting_match"] && (string)m.J["account_2_id"] == null) Start(m, true);
                    return (200, Envelope(a, new JObject { ["match"] = m.J }, 200));
                }
            }
            lock (_gate)
            {
                if (key != "POST authenticate" && key != "POST events") a = Caller(token);
                return (200, Envelope(a, Route(key, s, query, input, a), 200));
            }
        }
        catch (ApiError e)
        {
            lock (_gate) return (e.Status, Envelope(a, new JObject { ["error"] = e.Message }, e.Status));
        }
    }

    JToken Route(string key, string[] s, NameValueCollection q, JToken input, Account a) => key switch
    {
        "POST authenticate" => Authenticate(input),
        "GET me" => new JObject { ["account"] = a.J },
        "POST events" => new JObject { ["received"] = input.Count() }, // analytics batches: taken and dropped, nothing here reads them
        "GET accounts/*" => new JObject { ["account"] = Remote(Find(_accounts, s[1])) },
        "PATCH accounts/*" => PatchAccount(Own(a, s[1]), input),
        "PATCH accounts/*/providers" => PatchProviders(Own(a, s[1]), input),
        "GET accounts/*/friends" => Friends(Own(a, s[1])),
        "PATCH accounts/*/friends" => PatchFriends(Own(a, s[1]), input),
        "GET collections" => new JObject { ["collections"] = new JArray(a.Collections.Select(Render)) },
        "GET collections/*" => new JObject { ["collection"] = Render(CollectionOf(a, s[1])) },
        "POST collections" => AddCollection(a, input["collection"]),
        "PATCH collections/*" => PatchCollection(a, CollectionOf(a, s[1]), input),
        "DELETE collections/*" => DeleteCollection(a, CollectionOf(a, s[1])),
        "GET packs" => Packs(a, q),
        "GET packs/*" => new JObject { ["metadata"] = Meta(0, 1, 1, 1), ["pack"] = PackOf(a, s[1]) },
        "PATCH packs/*" => OpenPack(a, PackOf(a, s[1])),
        "POST products/*/purchases" => Purchase(a, Find(_products, s[1]), input),
        "POST purchases" => throw new ApiError(402, "Store receipts are not accepted: there is no billing service."),
        "GET goals" => new JObject { ["goal_counters"] = new JArray(_goals.Keys.Select(g => Counter(a, g))) },
        "GET goals/*" => new JObject { ["goal_counter"] = Counter(a, (string)Find(_goals, s[1])["id"]) },
        "PATCH goals/*" => PatchGoal(a, Find(_goals, s[1]), input),
        "GET scheduled_pves" => new JObject { ["scheduled_pves"] = new JArray(a.Seasons) },
        "GET scheduled_pves/*" => new JObject { ["scheduled_pve"] = SeasonOf(a, s[1]) },
        "PATCH scheduled_pves/*" => Replace(SeasonOf(a, s[1]), input),
        "GET scheduled_pves/*/matches" => new JObject { ["scheduled_pve_matches"] = new JArray(SeasonMatchesOf(a, s[1])) },
        "GET scheduled_pves/*/matches/*" => new JObject { ["scheduled_pve_match"] = SeasonMatchOf(a, s[1], s[3]) },
        "PATCH scheduled_pves/*/matches/*" => Replace(SeasonMatchOf(a, s[1], s[3]), input),
        "GET matches/*" => new JObject { ["match"] = Find(_matches, s[1]).J },
        "PATCH matches/*" => PatchMatch(a, Find(_matches, s[1]), input),
        "GET games" => new JObject { ["games"] = new JArray(_matches.Values.Where(m => Plays(m, a)).Select(m => m.Game)) },
        "GET games/*" => new JObject { ["game"] = GameView(Find(_games, s[1]), q["exclude_fields"]) },
        "PATCH games/*" => PatchGame(Find(_games, s[1]), input),
        "GET games/*/actions" => new JObject { ["actions"] = new JArray(Find(_games, s[1]).Game["actions"].Skip(StartIndex(q))) },
        "GET games/*/deltas" => new JObject { ["deltas"] = new JArray(Find(_games, s[1]).Deltas.Skip(StartIndex(q))) },
        "GET marketplace/offers" => Offers(a, q),
        "GET marketplace/offers/*" => new JObject { ["offer"] = Find(_offers, s[2]) },
        "POST marketplace/offers" => NewOffer(a, input["offer"]),
        "DELETE marketplace/offers/*" => CancelOffer(a, Find(_offers, s[2])),
        "GET marketplace/stats/weekly_sales" => WeeklySales(),
        "GET messages" => new JObject { ["messages"] = new JArray(a.Inbox) },
        "PATCH messages/*" => new JObject { ["updated"] = a.Inbox.RemoveAll(m => (string)m["id"] == s[1]) > 0 },
        _ => throw new ApiError(404, "No such call: " + key),
    };

    // Every reply carries the caller's unaccepted inbox messages; the client takes messages from nowhere else.
    string Envelope(Account a, JToken payload, int status) => new JObject
    {
        ["success"] = status < 400, ["server_timestamp"] = Json.UnixNow, ["payload"] = payload,
        ["messages"] = new JArray(a?.Inbox.Select(m => m.DeepClone()) ?? Enumerable.Empty<JToken>()), ["status_code"] = status,
    }.ToString(Formatting.None);

    // ---- accounts

    Account Caller(string token)
    {
        if (string.IsNullOrEmpty(token)) throw new ApiError(401, "This call needs x-chaos-token.");
        // An unknown token (the server keeps nothing across restarts) gets a fresh account, so a client's stored token never locks it out.
        return _tokens.TryGetValue(token, out var a) ? a : NewAccount(token, Enumerable.Empty<JToken>());
    }

    Account NewAccount(string token, IEnumerable<JToken> providers)
    {
        var start = _progressions[0];
        var a = new Account
        {
            J = new JObject
            {
                ["id"] = NewId(),
                ["profile"] = new JObject { ["name"] = "Guest", ["team_id"] = _teams[_random.Next(_teams.Count)] },
                ["ranking"] = new JObject { ["stars"] = 0, ["rank"] = start["rank"], ["title"] = start["title"], ["wins"] = 0, ["losses"] = 0 },
                ["data"] = new JObject { ["tutorial_steps"] = new JArray() },
                ["auth_token"] = token, ["device_ids"] = new JObject(), ["currencies"] = new JObject { ["common"] = 0 },
                ["purchase_limits"] = new JObject(), ["providers"] = new JArray(), ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
            },
        };
        foreach (var p in providers) AddProvider(a, p);
        a.Collections.Add(NewCollection(a, "default", new JObject { ["collection_type"] = "MIXED" }, true));
        _accounts[(string)a.J["id"]] = a;
        _tokens[token] = a;
        return a;
    }

    JObject Authenticate(JToken input)
    {
        var providers = input["providers"]?.Children().ToList() ?? new List<JToken>();
        var owners = providers.Select(p => FindByProvider(Upper(p["provider"]), (string)p["uid"])).Where(o => o != null).Distinct().ToList();
        if (owners.Count > 1) throw new ApiError(409, "These providers belong to different accounts.");
        var a = owners.FirstOrDefault() ?? ((bool?)input["upsert"] == true ? NewAccount(NewId(), providers) : throw new ApiError(404, "No account has these providers."));
        return new JObject { ["account"] = a.J };
    }

    Account FindByProvider(string provider, string uid) =>
        _accounts.Values.FirstOrDefault(a => a.J["providers"].Any(e => (string)e["provider"] == provider && (string)e["uid"] == uid));

    void AddProvider(Account a, JToken p)
    {
        string provider = Upper(p["provider"]), uid = (string)p["uid"];
        var owner = FindByProvider(provider, uid);
        if (owner != null && owner != a) throw new ApiError(409, $"This {provider} login belongs to another account.");
        RemoveProvider(a, provider);
        ((JArray)a.J["providers"]).Add(new JObject
        {
            ["id"] = NewId(), ["provider"] = provider, ["uid"] = uid, ["data"] = p["data"]?.DeepClone(), ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
        });
    }

    static void RemoveProvider(Account a, string provider) => a.J["providers"].Where(e => (string)e["provider"] == provider).ToList().ForEach(e => e.Remove());

    static JObject Remote(Account a) => new JObject
    {
        ["id"] = a.J["id"], ["profile"] = a.J["profile"], ["ranking"] = a.J["ranking"], ["created_at"] = a.J["created_at"], ["updated_at"] = a.J["updated_at"],
    };

    static Account Own(Account a, string id) => (string)a.J["id"] == id ? a : throw new ApiError(403, "Not your account.");

    JObject PatchAccount(Account a, JToken ops)
    {
        foreach (var op in ops)
        {
            string path = (string)op["path"], value = op["value"]?.Type == JTokenType.String ? (string)op["value"] : null;
            if (path == "/profile" || path == "/data") a.J[path.Substring(1)] = op["value"];
            else if (path.StartsWith("/device_ids/"))
            {
                var ids = (JArray)(a.J["device_ids"][Upper(path.Substring(12))] ??= new JArray());
                ids.Where(t => (string)t == value).ToList().ForEach(t => t.Remove());
                if (Is(op["op"], "add")) ids.Add(value);
            }
        }
        return Touched(a.J, new JObject { ["account"] = a.J });
    }

    JObject PatchProviders(Account a, JToken ops)
    {
        foreach (var op in ops)
        {
            if (Is(op["op"], "add")) AddProvider(a, op["value"]);
            else RemoveProvider(a, Upper(((string)op["path"]).TrimStart('/')));
        }
        return Touched(a.J, new JObject { ["account"] = a.J });
    }

    JObject Friends(Account a) => new JObject
    {
        ["friends"] = new JObject(a.Friends.Select(f => new JProperty(f.Key,
            new JArray(f.Value.Select(uid => FindByProvider(f.Key, uid)).Where(x => x != null).Select(Remote))))),
    };

    JObject PatchFriends(Account a, JToken ops)
    {
        foreach (var op in ops) a.Friends[Upper(((string)op["path"]).TrimStart('/'))] = op["value"].Values<string>().ToList();
        return Friends(a);
    }

    // ---- collections and card instances

    static Collection NewCollection(Account a, string name, JToken props, bool serverManaged) => new Collection
    {
        J = new JObject
        {
            ["id"] = NewId(), ["account_id"] = a.J["id"], ["status"] = "ACTIVE", ["name"] = name, ["props"] = props,
            ["server_managed"] = serverManaged, ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
        },
    };

    JObject Render(Collection c)
    {
        var o = (JObject)c.J.DeepClone();
        o["card_instances"] = new JArray(c.Cards.Select(id => _instances[id].DeepClone()));
        return o;
    }

    static Collection CollectionOf(Account a, string id) => a.Collections.FirstOrDefault(c => (string)c.J["id"] == id) ?? throw new ApiError(404, "No collection " + id);

    static Collection Default(Account a) => a.Collections[0];

    string Mint(Account a, string cardId)
    {
        var id = NewId();
        _instances[id] = new JObject
        {
            ["id"] = id, ["account_id"] = a.J["id"], ["card_id"] = cardId, ["status"] = "OPENED", ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
        };
        return id;
    }

    JObject AddCollection(Account a, JToken c)
    {
        var collection = NewCollection(a, (string)c["name"], c["props"] ?? new JObject(), false);
        a.Collections.Add(collection);
        return new JObject { ["collection"] = Render(collection) };
    }

    JObject PatchCollection(Account a, Collection c, JToken ops)
    {
        if ((bool)c.J["server_managed"]) throw new ApiError(403, "The server manages this collection.");
        foreach (var op in ops)
        {
            string path = (string)op["path"], value = (string)op["value"];
            if (path == "/name") c.J["name"] = value;
            else if (path == "/cards")
            {
                // New cards come only from packs and purchases; the one exception is drafting into an arena session.
                if ((string)c.J["name"] != "arena") throw new ApiError(403, "Cards are minted only into an arena draft.");
                c.Cards.Add(Mint(a, (string)Find(_cards, value)["id"]));
            }
            else if (Is(op["op"], "remove")) c.Cards.Remove(value);
            else if (!Default(a).Cards.Contains(value)) throw new ApiError(403, "Card instance not owned: " + value);
            else if (!c.Cards.Contains(value)) c.Cards.Add(value);
        }
        return Touched(c.J, new JObject { ["collection"] = Render(c) });
    }

    static JObject DeleteCollection(Account a, Collection c)
    {
        if ((bool)c.J["server_managed"]) throw new ApiError(403, "The server manages this collection.");
        a.Collections.Remove(c);
        return new JObject();
    }

    // ---- packs

    JObject NewPack(Account a, string series)
    {
        var pack = new JObject
        {
            ["id"] = NewId(), ["card_series_id"] = series, ["status"] = "UNOPENED", ["account_id"] = a.J["id"], ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
        };
        a.Packs.Add(pack);
        return pack;
    }

    static JObject PackOf(Account a, string id) => a.Packs.FirstOrDefault(p => (string)p["id"] == id) ?? throw new ApiError(404, "No pack " + id);

    static JObject Packs(Account a, NameValueCollection q)
    {
        var packs = a.Packs.Where(p => q["status"] == null || Is(p["status"], q["status"])).ToList();
        int limit = int.TryParse(q["limit"], out var l) ? l : packs.Count, offset = int.TryParse(q["offset"], out var o) ? o : 0;
        if (q["metadata_only"] == "true") return new JObject { ["metadata"] = Meta(offset, limit, 0, packs.Count) };
        var page = packs.Skip(offset).Take(limit).ToList();
        return new JObject { ["metadata"] = Meta(offset, limit, page.Count, packs.Count), ["packs"] = new JArray(page) };
    }

    static JObject Meta(int offset, int limit, int count, int total) =>
        new JObject { ["offset"] = offset, ["limit"] = limit, ["num_records"] = count, ["total_records"] = total };

    JObject OpenPack(Account a, JObject pack)
    {
        if ((string)pack["status"] != "UNOPENED") throw new ApiError(409, "This pack is already open.");
        pack["status"] = "OPENED";
        pack["opened_at"] = Json.Now;
        var ids = Draw((string)pack["card_series_id"], PackSize).Select(card => Mint(a, card)).ToList();
        Default(a).Cards.AddRange(ids);
        return Touched(pack, new JObject { ["pack"] = pack, ["card_instances"] = new JArray(ids.Select(id => _instances[id])) });
    }

    /// <summary>A card series holds the cards whose set_id is the series id; rarer cards come up less often (weight 6 - rarity).</summary>
    IEnumerable<string> Draw(string series, int count)
    {
        var pool = _cards.Values.Where(c => (string)c["set_id"] == series).ToList();
        if (pool.Count == 0) throw new ApiError(500, "No cards in series " + series);
        var weights = pool.Select(c => Math.Max(1, 6 - (int)c["rarity"])).ToList();
        for (int i = 0; i < count; i++)
        {
            int roll = _random.Next(weights.Sum()), pick = 0;
            while ((roll -= weights[pick]) >= 0) pick++;
            yield return (string)pool[pick]["id"];
        }
    }

    // ---- purchases (coins only)

    JObject Purchase(Account a, JObject product, JToken input)
    {
        string id = (string)product["id"];
        if (Is(product["currency"], "IAP")) throw new ApiError(400, "This product is sold through the app store only.");
        int quantity = Math.Max(1, (int?)input["quantity"] ?? 1), price = (int)Math.Ceiling((double)product["price"]) * quantity;
        var limits = (JObject)a.J["purchase_limits"];
        int bought = (int?)limits[id] ?? 0, coins = (int)a.J["currencies"]["common"];
        if (price == 0 && bought > 0) throw new ApiError(409, "This free product was already claimed.");
        if (coins < price) throw new ApiError(402, $"Not enough coins: {price} needed, {coins} held.");
        a.J["currencies"]["common"] = coins -= price;
        limits[id] = bought + quantity;

        var data = input["data"] as JObject;
        var result = new JObject();
        int count = quantity * ((int?)product["quantity"] ?? 1);
        switch ((string)product["type"])
        {
            case "currency":
                a.J["currencies"]["common"] = coins + count;
                result["currencies"] = new JObject { ["common"] = count };
                break;
            case "pack":
                string series = (string)product["data"]["card_series_id"], team = (string)data?["selected_id"];
                // Starter products deliver their whole series (player cards of the chosen team only) straight into the default collection.
                if ((bool?)product["data"]["open"] == true)
                    Default(a).Cards.AddRange(_cards.Values.Where(c => (string)c["set_id"] == series && (c["team_id"] == null || (string)c["team_id"] == team))
                        .Select(c => Mint(a, (string)c["id"])).ToList());
                else result["packs"] = new JArray(Enumerable.Range(0, count).Select(_ => NewPack(a, series)).ToList());
                break;
            case "season":
                result["scheduled_pve"] = NewSeason(a, (string)data?["team"] ?? (string)a.J["profile"]["team_id"]);
                break;
            case "arena":
                a.Collections.RemoveAll(c => (string)c.J["name"] == "arena");
                var arena = NewCollection(a, "arena", new JObject { ["collection_type"] = "MIXED" }, false);
                a.Collections.Add(arena);
                result["collection"] = Render(arena);
                break;
            // "team_change": counted and charged only.
        }
        return Touched(a.J, new JObject { ["purchase_results"] = result });
    }

    // ---- seasons (scheduled PVE)

    JObject NewSeason(Account a, string team)
    {
        var season = new JObject
        {
            ["id"] = NewId(), ["type"] = "SEASON", ["status"] = "AWAITING_START", ["name"] = $"Season {a.Seasons.Count + 1}",
            ["regular_match_count"] = RegularMatches, ["special_match_count"] = PlayoffRounds, ["special_qualifying_count"] = PlayoffQualifying,
            ["data"] = new JObject { ["team"] = team }, ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
        };
        var rivals = _teams.Where(t => t != team).OrderBy(_ => _random.Next()).ToList();
        a.SeasonMatches[(string)season["id"]] = Enumerable.Range(0, RegularMatches + PlayoffRounds).Select(i => new JObject
        {
            ["id"] = NewId(), ["type"] = i < RegularMatches ? "REGULAR" : "SPECIAL", ["status"] = "UPCOMING",
            ["difficulty"] = i < RegularMatches ? 1 + 3 * i / RegularMatches : 2 + (i - RegularMatches) / 2,
            ["opponent"] = rivals[i % rivals.Count], ["opponent_roster"] = new JArray(), ["game_count"] = i < RegularMatches ? 1 : PlayoffGames,
            ["win"] = false, ["score"] = new JObject(), ["schedule_order"] = i + 1, ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
        }).ToList();
        a.Seasons.Add(season);
        return season;
    }

    static JObject SeasonOf(Account a, string id) => a.Seasons.FirstOrDefault(p => (string)p["id"] == id) ?? throw new ApiError(404, "No season " + id);

    static List<JObject> SeasonMatchesOf(Account a, string id) => a.SeasonMatches.TryGetValue(id, out var m) ? m : throw new ApiError(404, "No season " + id);

    static JObject SeasonMatchOf(Account a, string id, string matchId) =>
        SeasonMatchesOf(a, id).FirstOrDefault(m => (string)m["id"] == matchId) ?? throw new ApiError(404, "No season match " + matchId);

    static JObject Replace(JObject target, JToken ops)
    {
        foreach (var op in ops)
        {
            var field = ((string)op["path"]).TrimStart('/');
            target[field] = field == "status" ? Upper(op["value"]) : op["value"];
        }
        return Touched(target, new JObject { ["success"] = true });
    }

    // ---- goals

    JObject Counter(Account a, string goalId)
    {
        if (!a.Goals.TryGetValue(goalId, out var counter))
            a.Goals[goalId] = counter = new JObject
            {
                ["id"] = NewId(), ["account_id"] = a.J["id"], ["goal_id"] = goalId, ["stats"] = new JObject(), ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
            };
        // A daily goal's progress is that of one server day: on a later day it starts over.
        else if (Is(_goals[goalId]["limits"]?["period"], "DAILY") && Day(counter["updated_at"]) < DateTime.UtcNow.Date)
        {
            counter["stats"] = new JObject();
            Touch(counter);
        }
        return counter;
    }

    JObject PatchGoal(Account a, JObject goal, JToken ops)
    {
        var counter = Counter(a, (string)goal["id"]);
        foreach (var op in ops)
        {
            if (Is(op["op"], "ADD")) AddStat(counter, ((string)op["path"]).Substring("/stats/".Length), (int)op["value"]);
            else if (Is(op["op"], "AWARD") && !Award(a, goal)) throw new ApiError(409, "This goal was already awarded in its period.");
            else if (Is(op["op"], "RESET_STATS")) counter["stats"] = new JObject();
        }
        return Touched(counter, new JObject { ["goal_counter"] = counter });
    }

    static void AddStat(JObject counter, string stat, int amount) => counter["stats"][stat] = ((int?)counter["stats"][stat] ?? 0) + amount;

    /// <summary>
    /// Grants every milestone whose criteria the counter meets, queues its reward message, then applies the goal's stat_reset.
    /// The goal's limits hold: a ONCE goal is awarded once per account, a DAILY one once per server day; past that it answers false and grants nothing.
    /// </summary>
    bool Award(Account a, JObject goal)
    {
        var counter = Counter(a, (string)goal["id"]);
        var period = Upper(goal["limits"]?["period"]);
        if (counter["last_rewarded_at"] != null && (period == "ONCE" || period == "DAILY" && Day(counter["last_rewarded_at"]) == DateTime.UtcNow.Date)) return false;
        var stats = (JObject)counter["stats"];
        var done = goal["rewards"].Where(m => ((JObject)m["criteria"]).Properties().All(c => ((JObject)c.Value).Properties()
            .All(t => Meets((int?)stats[c.Name] ?? 0, t.Name, (int)t.Value)))).ToList();
        foreach (var m in done)
        {
            a.J["currencies"]["common"] = (int)a.J["currencies"]["common"] + ((int?)m["awards"]?["currencies"]?["common"] ?? 0);
            foreach (var p in m["awards"]?["packs"] ?? new JArray())
                for (int i = 0; i < (int)p["quantity"]; i++) NewPack(a, (string)p["card_series_id"]);
            Queue(a, (string)m["message_type"], (string)m["message_text"], new JObject { ["goal"] = goal["id"], ["reward"] = m.DeepClone() });
        }
        if (done.Count == 0) return true;
        counter["last_rewarded_at"] = Json.Now;
        foreach (var reset in goal["stat_reset"] as JObject ?? new JObject()) stats[reset.Key] = reset.Value;
        Touch(a.J);
        return true;
    }

    static bool Meets(int value, string op, int bound) => op switch
    {
        "LT" => value < bound, "LTE" => value <= bound, "EQ" => value == bound, "GTE" => value >= bound, "GT" => value > bound, _ => false,
    };

    static void Queue(Account a, string type, string text, JObject data) => a.Inbox.Add(new JObject
    {
        ["id"] = NewId(), ["created_at"] = Json.Now, ["type"] = type, ["text"] = text, ["data"] = data,
    });

    // ---- matches and games

    (Match, bool) NewMatch(Account a, JToken input)
    {
        string type = Upper(input["game_type"]), me = (string)a.J["id"], opponent = (string)input["opponent_id"];
        var data = Seat(input["data"]);
        var waiting = opponent == null ? _matches.Values.FirstOrDefault(w => w.Type == type && (bool)w.J["awaiting_match"]
            && (string)w.J["account_2_id"] == null && (string)w.J["account_1_id"] != me) : null;
        if (waiting != null)
        {
            Pair(waiting, me, data);
            return (waiting, false);
        }
        var game = new JObject { ["id"] = NewId(), ["status"] = "CREATED", ["data"] = null, ["actions"] = new JArray(), ["created_at"] = Json.Now, ["updated_at"] = Json.Now };
        var m = new Match
        {
            Type = type, Game = game,
            J = new JObject
            {
                ["id"] = NewId(), ["game_id"] = game["id"], ["account_1_id"] = me, ["account_1_data"] = data, ["account_2_id"] = opponent,
                ["account_2_data"] = null, ["awaiting_match"] = true, ["ai_match"] = false, ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
            },
        };
        _matches[(string)m.J["id"]] = m;
        _games[(string)game["id"]] = m;
        return (m, opponent == null);
    }

    /// <summary>A seat's data goes back as the JSON string that MatchAccountData's constructor decodes: {"_data":"&lt;the player's base64&gt;"}.</summary>
    static JToken Seat(JToken data) => data?["data"] == null ? null : new JObject { ["_data"] = data["data"] }.ToString(Formatting.None);

    static void Pair(Match m, string account, JToken data)
    {
        m.J["account_2_id"] = account;
        m.J["account_2_data"] = data;
        Start(m, false);
        m.Paired.TrySetResult();
    }

    static void Start(Match m, bool ai)
    {
        if (ai) m.J["account_2_id"] = "ai-" + NewId();
        m.J["awaiting_match"] = false;
        m.J["ai_match"] = ai;
        m.J["matched_at"] = Json.Now;
        m.Game["status"] = "PLAYING";
        Touch(m.Game);
        Touch(m.J);
    }

    static bool Plays(Match m, Account a) => (string)m.J["account_1_id"] == (string)a.J["id"] || (string)m.J["account_2_id"] == (string)a.J["id"];

    JObject PatchMatch(Account a, Match m, JToken ops)
    {
        string goalId = null;
        foreach (var op in ops)
        {
            var path = (string)op["path"];
            if (Is(op["op"], "AUTOMATCH")) { if ((bool)m.J["awaiting_match"]) Start(m, true); }
            else if (path == "/account_2_data") Pair(m, (string)a.J["id"], Seat(op["value"]));
            else if (path == "/winner_id") m.Winner = (string)op["value"];
            else if (Is(op["op"], "AWARD")) goalId = (string)op["value"];
        }
        if (m.Winner != null) Resolve(m, goalId);
        return new JObject { ["match"] = m.J };
    }

    /// <summary>Ends the game; each human side gets "match:&lt;type&gt;:win|loss" on the named goal and its award, and a ranked game moves the ranking.</summary>
    void Resolve(Match m, string goalId)
    {
        if ((string)m.Game["status"] == "COMPLETED") return;
        m.Game["status"] = "COMPLETED";
        m.Game["completed_at"] = Json.Now;
        Touch(m.Game);
        var goal = goalId != null && _goals.TryGetValue(goalId, out var g) ? g : null;
        foreach (var id in new[] { (string)m.J["account_1_id"], (string)m.J["account_2_id"] })
        {
            if (id == null || !_accounts.TryGetValue(id, out var a)) continue;
            bool win = id == m.Winner;
            if (goal != null)
            {
                AddStat(Counter(a, goalId), $"match:{m.Type.ToLowerInvariant()}:{(win ? "win" : "loss")}", 1);
                Award(a, goal);
            }
            if (m.Type == "RANKED") Rank(a, win);
        }
    }

    /// <summary>A win adds a star, a loss takes one; past the rank's stars the player moves up a rank, below zero down one where the rank allows demotion.</summary>
    void Rank(Account a, bool win)
    {
        var r = (JObject)a.J["ranking"];
        string tally = win ? "wins" : "losses";
        r[tally] = (int)r[tally] + 1;
        int index = _progressions.FindIndex(p => (int)p["rank"] == (int)r["rank"]), stars = (int)r["stars"] + (win ? 1 : -1);
        if (index < 0) index = 0;
        var step = _progressions[index];
        if (stars > (int)step["stars"]) { if (index + 1 < _progressions.Count) { index++; stars = 1; } else stars = (int)step["stars"]; }
        else if (stars < 0) { if ((bool)step["can_be_demoted"] && index > 0) { index--; stars = (int)_progressions[index]["stars"] - 1; } else stars = 0; }
        r["rank"] = _progressions[index]["rank"];
        r["stars"] = stars;
        r["title"] = _progressions[index]["title"];
        Touch(a.J);
    }

    static JObject GameView(Match m, string exclude)
    {
        if (exclude == null || !exclude.Contains("actions")) return m.Game;
        var view = (JObject)m.Game.DeepClone();
        view.Remove("actions");
        return view;
    }

    static JObject PatchGame(Match m, JToken ops)
    {
        foreach (var op in ops)
        {
            var path = (string)op["path"];
            if (path == "/actions") ((JArray)m.Game["actions"]).Add((string)op["value"]);
            else if (path == "/deltas") m.Deltas.Add((string)op["value"]);
            else if (path == "/data") m.Game["data"] = (string)op["value"];
            else if (path == "/status") m.Game["status"] = Upper(op["value"]);
        }
        return Touched(m.Game, new JObject { ["game"] = m.Game });
    }

    static int StartIndex(NameValueCollection q) => int.TryParse(q["start_idx"], out var i) ? i : 0;

    // ---- market

    JObject Offers(Account a, NameValueCollection q)
    {
        IEnumerable<JObject> offers = _offers.Values;
        foreach (var field in new[] { "account_id", "card_id", "card_instance_id" })
            if (q[field] != null) offers = offers.Where(o => (string)o[field] == q[field]);
        foreach (var field in new[] { "offer_type", "order_type", "status" })
            if (q[field] != null && q[field] != "all") offers = offers.Where(o => Is(o[field], q[field]));
        if (q["exclude_mine"] == "true") offers = offers.Where(o => (string)o["account_id"] != (string)a.J["id"]);
        var sort = q["sort_field"] == "amount" ? "amount" : q["sort_field"] == "closed_at" ? "updated_at" : "created_at";
        Func<JObject, IComparable> by = o => sort == "amount" ? (int)o["amount"] : (string)o[sort];
        var all = (q["sort_dir"] == "desc" ? offers.OrderByDescending(by) : offers.OrderBy(by)).ToList();
        int offset = int.TryParse(q["offset"], out var f) ? f : 0, limit = int.TryParse(q["limit"], out var l) ? l : all.Count;
        var page = all.Skip(offset).Take(limit).ToList();
        var reply = new JObject { ["metadata"] = Meta(offset, limit, page.Count, all.Count) };
        if (q["metadata_only"] != "true") reply["offers"] = new JArray(page);
        return reply;
    }

    JObject NewOffer(Account a, JToken o)
    {
        string type = Upper(o["offer_type"]);
        int amount = (int)o["amount"];
        if (amount <= 0) throw new ApiError(400, "An offer needs a positive amount.");
        var offer = new JObject
        {
            ["id"] = NewId(), ["account_id"] = a.J["id"], ["status"] = "OPEN", ["offer_type"] = type, ["order_type"] = Upper(o["order_type"]) ?? "LIMIT",
            ["props"] = new JObject(), ["amount"] = amount, ["created_at"] = Json.Now, ["updated_at"] = Json.Now,
        };
        if (type == "ASK")
        {
            // The card leaves the default collection and every deck and waits in escrow with the offer.
            var instance = (string)o["card_instance_id"];
            if (!Default(a).Cards.Contains(instance)) throw new ApiError(403, "Card instance not owned: " + instance);
            a.Collections.ForEach(c => c.Cards.Remove(instance));
            offer["card_instance_id"] = instance;
            offer["card_id"] = _instances[instance]["card_id"];
        }
        else if (type == "BID")
        {
            // The bid's coins are held until it is filled or canceled.
            offer["card_id"] = Find(_cards, (string)o["card_id"])["id"];
            int coins = (int)a.J["currencies"]["common"];
            if (coins < amount) throw new ApiError(402, $"Not enough coins: {amount} needed, {coins} held.");
            a.J["currencies"]["common"] = coins - amount;
        }
        else throw new ApiError(400, "offer_type must be ASK or BID.");
        _offers[(string)offer["id"]] = offer;

        var other = type == "ASK" ? "BID" : "ASK";
        var match = _offers.Values.Where(x => (string)x["status"] == "OPEN" && (string)x["offer_type"] == other && (string)x["card_id"] == (string)offer["card_id"]
                && (string)x["account_id"] != (string)a.J["id"] && (type == "ASK" ? (int)x["amount"] >= amount : (int)x["amount"] <= amount))
            .OrderBy(x => type == "ASK" ? -(int)x["amount"] : (int)x["amount"]).ThenBy(x => (string)x["created_at"]).FirstOrDefault();
        if (match != null)
        {
            if (type == "ASK") Trade(offer, match, (int)match["amount"]);
            else Trade(match, offer, (int)match["amount"]);
        }
        return new JObject { ["offer"] = offer };
    }

    /// <summary>Fills an ask with a bid at the resting offer's price: the card goes to the buyer, the coins to the seller, the buyer keeps any excess.</summary>
    void Trade(JObject ask, JObject bid, int price)
    {
        Account seller = _accounts[(string)ask["account_id"]], buyer = _accounts[(string)bid["account_id"]];
        var instance = (string)ask["card_instance_id"];
        _instances[instance]["account_id"] = buyer.J["id"];
        Touch(_instances[instance]);
        Default(buyer).Cards.Add(instance);
        bid["card_instance_id"] = instance;
        seller.J["currencies"]["common"] = (int)seller.J["currencies"]["common"] + price;
        buyer.J["currencies"]["common"] = (int)buyer.J["currencies"]["common"] + (int)bid["amount"] - price;
        var name = (string)_cards[(string)ask["card_id"]]["name"];
        foreach (var o in new[] { ask, bid })
        {
            o["status"] = "CLOSED";
            Touch(o);
        }
        Queue(seller, "marketplace:item:sold", $"{name} sold for {price} coins.", new JObject { ["offer"] = ask.DeepClone() });
        Queue(buyer, "marketplace:item:purchased", $"You bought {name} for {price} coins.", new JObject { ["offer"] = bid.DeepClone() });
    }

    JObject CancelOffer(Account a, JObject offer)
    {
        if ((string)offer["account_id"] != (string)a.J["id"]) throw new ApiError(403, "Not your offer.");
        if ((string)offer["status"] != "OPEN") throw new ApiError(409, "This offer is no longer open.");
        offer["status"] = "CANCELED";
        if ((string)offer["offer_type"] == "ASK") Default(a).Cards.Add((string)offer["card_instance_id"]);
        else a.J["currencies"]["common"] = (int)a.J["currencies"]["common"] + (int)offer["amount"];
        Queue(a, "marketplace:item:canceled", $"Your offer for {(string)_cards[(string)offer["card_id"]]["name"]} was canceled.", new JObject { ["offer"] = offer.DeepClone() });
        return Touched(offer, new JObject { ["offer"] = offer });
    }

    JObject WeeklySales()
    {
        var sold = _offers.Values.Where(o => (string)o["offer_type"] == "ASK" && (string)o["status"] == "CLOSED")
            .Select(o => DateTime.Parse((string)o["updated_at"]).ToUniversalTime()).Where(t => DateTime.UtcNow - t < TimeSpan.FromDays(7)).ToList();
        return new JObject { ["sales"] = new JArray(Enum.GetValues<DayOfWeek>().Select(d => new JObject { ["day_of_week"] = d.ToString(), ["sold_count"] = sold.Count(t => t.DayOfWeek == d) })) };
    }

    // ---- helpers

    static Dictionary<string, JObject> ById(IEnumerable<JToken> list) => list.Cast<JObject>().ToDictionary(o => (string)o["id"]);

    static T Find<T>(Dictionary<string, T> map, string id) => map.TryGetValue(id, out var value) ? value : throw new ApiError(404, "Not found: " + id);

    static string NewId() => Guid.NewGuid().ToString();

    static string Upper(JToken t) => ((string)t)?.ToUpperInvariant();

    static bool Is(JToken t, string value) => string.Equals((string)t, value, StringComparison.OrdinalIgnoreCase);

    static void Touch(JObject o) => o["updated_at"] = Json.Now;

    static DateTime Day(JToken time) => DateTime.Parse((string)time).ToUniversalTime().Date;

    static JObject Touched(JObject o, JObject reply)
    {
        Touch(o);
        return reply;
    }
}
