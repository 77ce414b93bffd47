using UnityEngine;
using System.Collections;

using ArenaEngineIntegration;

using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using TC.Data;
using TC.ConfigService;
using TC.CourtService;
using CoreExtensions;
using TC.AppConfig;

/* Provides a base for the intergration with ObjectRegistry service.
 * If ObjectRegistry is unnecessary, look into using MonoBehaviourExtensions's
 * WaitFor extension method instead.
 */
public class AuthenticatedBaseService <TLocalAccount> : BaseService
    where TLocalAccount : BaseLocalAccount
{
    [ObjectRegistryDependency]
    protected IAuthenticationService<TLocalAccount> _authService;

    /**
     * Any call to an API will only be sucessfully made after the app has an existing account
     */
    protected override System.Collections.IEnumerator WaitForInitializationRequirements ()
    {
        // Polls once per frame until authentication leaves NONE, so no API call starts before
        // sign-in ends.
        while (_authService.AuthStatus == AuthenticationStatus.NONE)
        {
            yield return null;
        }
        // Yields true only on SUCCESS; any other finished status yields false.
        yield return _authService.AuthStatus == AuthenticationStatus.SUCCESS;
    }
}
