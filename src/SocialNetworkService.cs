using OBDALIA.ObjectRegistry;
using OBDALIA.Social;
using TC.Types;
using OBDALIA.Utils;
using OBDALIA.Utils.Json;
using OBDALIA.Utils.Threading;

/// <summary> Service for interacting with accounts in the social network </summary>
public class SocialNetworkService : SocialNetworkService<Account, Peer>, ISocialNetworkService {}
