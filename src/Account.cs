/*
 * Exposes the local account held by the registry's account service as a static instance, and
 * declares an empty remote account type.
 */
using UnityEngine;
using OBDALIA.ObjectRegistry;

public class Account : OBDALIA.Renrevel.Account.BaseLocalAccount
{
    public static Account Instance
    {
        get
        {
            return Registry.Find<IAccountService>().Account;
        }
    }
}

public class Peer : OBDALIA.Renrevel.Account.BaseRemoteAccount
{

}
