/*
 * Binds the generic authentication service to the Account and Peer types, adding nothing.
 */
using Vallania.Account;

using TC;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;

using TC.Comms.Bytesource;

using UnityEngine;

public class AuthenticationService : AuthenticationService<Account, Peer>, IAuthenticationService
{
}
