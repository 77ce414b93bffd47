/*
 * Manages scheduled PVE entries and their matches. Entries are read through a filter or an id, and
 * matches are addressed by parent id plus match id. Status changes, match results and refreshes
 * run as asynchronous operations, with an update event for each kind.
 */
using System;
using System.Collections.Generic;

using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using GPSPve = OBDALIA.Renrevel.ScheduledPVE;

public interface IScheduledPVEService<TLocalAccount> : IObjectRegistryClient, IService
{
    event Action<GPSPve.ScheduledPVE> ScheduledPVEUpdated;
    event Action<GPSPve.ScheduledPVEMatch> ScheduledPVEMatchUpdated;

    GPSPve.ScheduledPVE[] GetScheduledPVEs(Predicate<GPSPve.ScheduledPVE> filter);
    GPSPve.ScheduledPVE GetScheduledPVE(string id);

    IAsyncOp<bool> SetScheduledPVEStatus(string id, GPSPve.ScheduledPVE.StatusType status);

    GPSPve.ScheduledPVEMatch[] GetScheduledPVEMatches(string parentId);
    GPSPve.ScheduledPVEMatch GetScheduledPVEMatch(string parentId, string id);
    IAsyncOp<bool> UpdateScheduledPVEMatch(string parentId, string id, GPSPve.ScheduledPVEMatch.StatusType status, Dictionary<string, int> score, bool win);

    IAsyncOp<bool> Refresh();
    bool IsComplete(string id);
}
