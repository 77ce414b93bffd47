/*
 * Adds no behavior of its own; Initialize just returns the base class's routine.
 */
using System.Collections;

using OBDALIA.ObjectRegistry;
using UnityEngine;

public class MigrationService : AuthenticatedBaseService<Account>, IMigrationService
{
	protected override IEnumerator Initialize()
	{
	    return base.Initialize();
	}
}
