/*
 * Sets up the app's service locator. Awake binds each interface or concrete type in the static
 * Registry to an implementation, and code elsewhere fetches these with Registry.Find, as
 * FlashSaleUI does for ISeasonsService and IInventoryService. Most bindings are singletons, made
 * through ToSingletonObject, ToSingletonGameObject or ToSingletonPrefab. Three admin settings
 * decide whether test or bypass versions are used for the deck service and tutorial tracker, and
 * whether Unity's cache is cleared. Start then destroys this object, since its work ends in Awake.
 */
using UnityEngine;
using OBDALIA.ObjectRegistry;
using TC.Tools;
using OBDALIA.Reachability;
using OBDALIA.Social;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Collection;
using OBDALIA.Renrevel.Message;
using OBDALIA.Renrevel.Purchase;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Account.Editor;
using OBDALIA.Renrevel.Pack;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.Renrevel.Market;
using TC.Integrations;
using TC.Serialization;
using OBDALIA.Pubsub;
using TC.Analytics;
using TC.AppConfig;
using TC.Data;
using OBDALIA.Renrevel.Inventory;

public class RegistryInit : MonoBehaviour
{
    public GameObject AudioManagerPrefab;
    public GameObject PushRegistrarPrefab;

    public void Awake()
    {
        // AppSettings comes from a ScriptableSingleton, and the build configuration is whichever
        // one it marks active. Both are bound as ready-made instances rather than singletons built
        // by the registry.
        var appSettings = ScriptableSingleton<AppSettings>.Instance;
        var buildConfig = appSettings.ActiveBuildConfig;

        Registry.Bind<AppSettings>().ToInstance(appSettings);
        Registry.Bind<BuildConfig>().ToInstance(buildConfig);

        Registry.Bind<CrittercismInit>().ToSingletonGameObject<CrittercismInit>(true);
        // Two ISerializer bindings share one interface and are told apart by name, so callers must
        // ask for "JsonFx" or "JsonDotNet". The JsonFx one is wrapped in EncryptedSerializer.
        Registry.Bind<ISerializer>("JsonFx").ToSingletonObject<EncryptedSerializer<JsonFx.Utils.JsonFxSerializer>>();
        Registry.Bind<ISerializer>("JsonDotNet").ToSingletonObject<JsonDotNetSerializer>();
        Registry.Bind<IReachability>().ToSingletonGameObject<ReachabilityManager>(true);
        Registry.Bind<IServerConnection<ServerMessage>>().ToSingletonGameObject<ServerConnection>();
        Registry.Bind<ErrorHandler>().ToSingletonGameObject<ErrorHandler>(true);

        // Setup Analytics
        Registry.Bind<IAnalyticsEndpoint>().ToSingletonObject<RenrevelAnalyticsEndpoint>();
        Registry.Bind<IAnalyticsService>().ToSingletonGameObject<AnalyticsService>();

        // Setup Facebook
        Registry.Bind<FacebookService>().ToSingletonGameObject<FacebookService>(true);

        Registry.Bind<StatRouter>().ToSingletonObject<StatRouter>();

        Registry.Bind<IStaticDataService>().ToSingletonGameObject<StaticDataService>();
        // Client interfaces list only entity types, while each implementation also takes
        // ServerMessage as its first type argument, so callers never need to name the message
        // type.
        Registry.Bind<IAccountClient<Account, Peer>>().ToSingletonObject<AccountClient<ServerMessage, Account, Peer>>();
        Registry.Bind<IServerMessageClient<ServerMessage>>().ToSingletonObject<ServerMessageClient<ServerMessage>>();
        Registry.Bind<ICollectionClient<CardCollection, CardCollectionProps, CardReference>>().ToSingletonObject<CollectionClient<ServerMessage, CardCollection, CardCollectionProps, CardReference>>();
        Registry.Bind<IPurchaseClient<CardPack>>().ToSingletonObject<PurchaseClient<ServerMessage, CardPack>>();
        Registry.Bind<IPackClient<CardPack, CardReference>>().ToSingletonObject<PackClient<ServerMessage, CardPack, CardReference>>();
        Registry.Bind<IGameClient<Game, OBDALIA.NBAEngine.Runtime.GameState, OBDALIA.NBAEngine.Events.NBAPlayerAction>>().ToSingletonObject<GameClient<ServerMessage, Game, OBDALIA.NBAEngine.Runtime.GameState, OBDALIA.NBAEngine.Events.NBAPlayerAction>>();
        Registry.Bind<IMatchClient<Match, MatchAccountData>>().ToSingletonObject<MatchClient<ServerMessage, Match, MatchAccountData>>();
        

        Registry.Bind<IMarketClient<MarketOffer, MarketOfferData>>().ToSingletonObject<MarketClient<ServerMessage, MarketOffer, MarketOfferData>>();

        Registry.Bind<OBDALIA.Renrevel.Goals.IGoalClient>().ToSingletonObject<OBDALIA.Renrevel.Goals.GoalClient<ServerMessage>>();
        Registry.Bind<OBDALIA.Renrevel.ScheduledPVE.IScheduledPVEClient>().ToSingletonObject<OBDALIA.Renrevel.ScheduledPVE.ScheduledPVEClient<ServerMessage>>();
        Registry.Bind<IPubsubService>().ToSingletonGameObject<PubnubService>();
        Registry.Bind<IAppStoreClient>().ToSingletonGameObject<GoogleAppStoreClient>();

        Registry.Bind<IStoreService>().ToSingletonGameObject<StoreService>();
        Registry.Bind<IAccountService>().ToSingletonGameObject<AccountService>();
        Registry.Bind<ISocialNetworkService>().ToSingletonGameObject<SocialNetworkService>();
        Registry.Bind<IInventoryService>().ToSingletonGameObject<InventoryService>();
        // With the use_local_gameplayer admin setting, requests for IDeckService get
        // TestDeckService instead of DeckService. The check runs once, here in Awake.
        if (AdminSettings.IsSet("use_local_gameplayer"))
        {
            Registry.Bind<IDeckService>().ToSingletonGameObject<TestDeckService>();
        }
        else
        {
            Registry.Bind<IDeckService>().ToSingletonGameObject<DeckService>();
        }

        Registry.Bind<IGameService>().ToSingletonGameObject<GameService>();
        Registry.Bind<IMatchService>().ToSingletonGameObject<MatchService>();


        Registry.Bind<IAccountConflictHandler>().ToSingletonGameObject<AccountConflictHandler>();
        Registry.Bind<IAuthenticationService>().ToSingletonGameObject<AuthenticationService>();
        Registry.Bind<IServerMessageInbox>().ToSingletonGameObject<ServerMessageInbox>();
        // These two singletons come from the AudioManagerPrefab and PushRegistrarPrefab fields,
        // which are assigned in the inspector rather than in code.
        Registry.Bind<AudioManager>().ToSingletonPrefab<AudioManager>(AudioManagerPrefab, true);
        Registry.Bind<PushRegistrar>().ToSingletonPrefab<PushRegistrar>(PushRegistrarPrefab, true);

        Registry.Bind<IPresenceService>().ToSingletonGameObject<PresenceService>();
        Registry.Bind<IMarketService>().ToSingletonGameObject<MarketService>();
        Registry.Bind<IGoalService>().ToSingletonGameObject<GoalService>();
        Registry.Bind<IScheduledPVEService>().ToSingletonGameObject<ScheduledPVEService>();
        Registry.Bind<IDailyChallengeService>().ToSingletonGameObject<DailyChallengeService>();
        Registry.Bind<ILeagueChallengeService>().ToSingletonGameObject<LeagueChallengeService>();
        Registry.Bind<IAchievementService>().ToSingletonGameObject<AchievementService>();
        Registry.Bind<ISeasonsService>().ToSingletonGameObject<SeasonsService>();
        Registry.Bind<IArenaService>().ToSingletonGameObject<ArenaService>();
        // Arena deck constructors are four named bindings of one interface. The name string is the
        // key a caller passes to pick a strategy, so renaming one breaks any lookup still using
        // the old string.
        Registry.Bind<IArenaProtoDeckConstructor>("MixedFullRandom").ToSingletonGameObject<MixedFullRandomARD>();
        Registry.Bind<IArenaProtoDeckConstructor>("MixedAtLeastOne").ToSingletonGameObject<MixedAtLeastOneARD>();
        Registry.Bind<IArenaProtoDeckConstructor>("OrderedFullRandom").ToSingletonGameObject<OrderedFullRandomARD>();
        Registry.Bind<IArenaProtoDeckConstructor>("OrderedBySubType").ToSingletonGameObject<OrderedBySubTypeARD>();
        Registry.Bind<IMigrationService>().ToSingletonGameObject<MigrationService>();

        
        // skip_tutorial swaps in BypassedTutorialTracker for ITutorialTracker.
        if(AdminSettings.IsSet("skip_tutorial")){
            Registry.Bind<ITutorialTracker>().ToSingletonGameObject<BypassedTutorialTracker>();
        } else {
            Registry.Bind<ITutorialTracker>().ToSingletonGameObject<TutorialTracker>();
        }

        if (AdminSettings.IsSet("clear_cache"))
        {
            // Caching.CleanCache empties Unity's asset-bundle cache; this runs only when the
            // clear_cache admin setting is present.
            Caching.CleanCache();
        }
    }

    public void Start()
    {
        // The whole game object can go because Registry is reached statically, so later lookups
        // never pass through this component.
        Destroy(this.gameObject);
    }
}
