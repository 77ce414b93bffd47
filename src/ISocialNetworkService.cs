/*
 * Closes the generic social network service interface over Account, needing no type argument.
 */
using OBDALIA.Social;

public interface ISocialNetworkService : ISocialNetworkService<Account>
{
}
