/*
 * Keeps a local cache of scheduled PVE records and their matches, both fetched through the
 * injected client. Public reads look only at that cache and return null, false or a failed op
 * unless Status is READY. Writes send server data operations, and on success re-fetch the changed
 * record so that the cache and the update events reflect the server. Initialize and Refresh both
 * run InternalRefresh, which loads every PVE one at a time and then the matches of every cached
 * PVE. Each step is a coroutine that waits for its call before starting the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OBDALIA.Utils;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.ScheduledPVE;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using CoreExtensions;

public class ScheduledPVEService<TLocalAccount> : AuthenticatedBaseService<TLocalAccount>, IScheduledPVEService where TLocalAccount : BaseLocalAccount {

	[ObjectRegistryDependency] protected IScheduledPVEClient _scheduledPVEClient;

	protected Dictionary<string, ScheduledPVE> _scheduledPVEs = new Dictionary<string, ScheduledPVE>();
	/// <summary>
	/// Starts null and is created lazily on the first match fetched; the outer key is the parent
	/// PVE id and the inner key is the match id.
	/// </summary>
	protected Dictionary<string, Dictionary<string, ScheduledPVEMatch>> _scheduledPVEMatches;
    
    public event Action<ScheduledPVE> ScheduledPVEUpdated;
    public event Action<ScheduledPVEMatch> ScheduledPVEMatchUpdated;

    public ScheduledPVEService () {
    }

    public ScheduledPVE[] GetScheduledPVEs (Predicate<ScheduledPVE> filter) {
		// Null here means "not ready or nothing loaded", which callers can tell apart from an
		// empty array meaning no PVE matched the filter.
		if (Status != ServiceStatus.READY || _scheduledPVEs == null) {
			return null;
		}
		var items = new List<ScheduledPVE>(_scheduledPVEs.Values);
		return items.FindAll(filter).ToArray();		
	}

	public ScheduledPVE GetScheduledPVE(string id) {
		if (Status != ServiceStatus.READY || _scheduledPVEs == null || !_scheduledPVEs.ContainsKey(id)) {
			return null;
		}
		return _scheduledPVEs[id];
    }

    public IAsyncOp<bool> SetScheduledPVEStatus (string id, ScheduledPVE.StatusType status) {
		if (Status != ServiceStatus.READY) {
			return new FailureOp<bool>(false);
		}
		return this.AsyncOp<bool>(InternalUpdateScheduledPVE(id, status));
	}

	public ScheduledPVEMatch[] GetScheduledPVEMatches (string parentId) {
		if (Status != ServiceStatus.READY || _scheduledPVEMatches == null || !_scheduledPVEMatches.ContainsKey(parentId)) {
			return null;
		}
		// send a copy since we don't want the user to modifier match data outside of the engine
		var items = new List<ScheduledPVEMatch>(_scheduledPVEMatches[parentId].Values);
		// Orders the copy by ScheduleOrder, ascending, with null entries first; the cached
		// dictionary itself is left unsorted.
		items.Sort(ScheduledPVEMatchSortDelegate);
		return items.ToArray();
	}

	public ScheduledPVEMatch GetScheduledPVEMatch (string parentId, string id) {
		if (Status != ServiceStatus.READY || _scheduledPVEMatches == null || !_scheduledPVEMatches.ContainsKey(parentId)  || !_scheduledPVEMatches[parentId].ContainsKey(id)) {
			return null;
		}
		return _scheduledPVEMatches[parentId][id];
	}

	public IAsyncOp<bool> UpdateScheduledPVEMatch (string parentId, string id, ScheduledPVEMatch.StatusType status, Dictionary<string, int> score, bool win) {
		if (Status != ServiceStatus.READY) {
			return new FailureOp<bool>(false);
		}
		return this.AsyncOp<bool>(InternalUpdateScheduledPVEMatch(parentId, id, status, score, win));
	}

	public IAsyncOp<bool> Refresh () {
		if (Status != ServiceStatus.READY) {
			return new FailureOp<bool>(false);
		}
		return this.AsyncOp<bool>(InternalRefresh());
	}

	public bool IsComplete (string id) {
		if (Status != ServiceStatus.READY) {
			return false;
		}

		var schedPVE = GetScheduledPVE(id);
		// A missing id and a service that is not ready both give false, so false does not prove
		// the PVE exists.
		return (schedPVE != null && schedPVE.Status == ScheduledPVE.StatusType.COMPLETED);
	}

    protected override IEnumerator Initialize () {
		// Makes a repeated Initialize a no-op once the service is ready.
		if(Status == ServiceStatus.READY) yield break;
		
		yield return StartCoroutine(InternalRefresh());
	}

	protected IEnumerator InternalUpdateScheduledPVE (string id, ScheduledPVE.StatusType status) {
        var op = new ScheduledPVEStatusOp(status);
		var apiCall = _scheduledPVEClient.UpdateScheduledPVE(id, new ServerDataOperation[] { op }, null, null);
		// The last value this coroutine yields becomes the op's result, so the refresh below
		// finishes before callers see true and read the cache.
		yield return this.WaitFor(apiCall);
		if (!apiCall.HasError && apiCall.Response.Success) {
			// A failed re-fetch is not reported; the op still returns true and the cache keeps its
			// old entry.
			yield return StartCoroutine(RefreshSchedulePVE(id));
            yield return apiCall.Response.Success;
        } else {
            yield return false;
        }
    }

	protected IEnumerator InternalUpdateScheduledPVEMatch (string parentId, string id, ScheduledPVEMatch.StatusType status, Dictionary<string, int> score, bool win) {
        // send down the actual updates to the match data
        var ops = new List<ServerDataOperation>();
        // Status, score and win go to the server together in a single update call.
        ops.Add(new ScheduledPVEMatchStatusOp(status));
        ops.Add(new ScheduledPVEMatchScoreOp(score));
        ops.Add(new ScheduledPVEMatchWinOp(win));

		var apiCall = _scheduledPVEClient.UpdateScheduledPVEMatch(parentId, id, ops.ToArray(), null, null);
		yield return this.WaitFor(apiCall);
		// Same pattern as the PVE update: on success the cache is refreshed first, then true is
		// yielded.
		if (!apiCall.HasError && apiCall.Response.Success) {
			yield return StartCoroutine(RefreshSchedulePVEMatch(parentId, id));
            yield return apiCall.Response.Success;
        } else {
            yield return false;
        }
    }

	protected IEnumerator InternalRefresh () {

		var apiCall = _scheduledPVEClient.GetAllScheduledPVEs(null, null);
		yield return this.WaitFor(apiCall);
		// If the listing fails, the PVE step is skipped, but the match step below still runs for
		// whatever PVEs are already cached.
		if (!apiCall.HasError && apiCall.HasResponse) {
			foreach(var schedPVE  in apiCall.Response.ScheduledPVEs) {
				yield return StartCoroutine(RefreshSchedulePVE(schedPVE.Id));
            }
		}

		if (_scheduledPVEs != null) {
			// Fetches run one after another, so a refresh costs one list call per PVE plus one
			// fetch call per match.
			foreach(var schedPVE in _scheduledPVEs.Values) {
				var parentId = schedPVE.Id;
				var matchesCall = _scheduledPVEClient.GetAllScheduledPVEMatches(parentId, null, null);
				yield return this.WaitFor(matchesCall);
				if (!matchesCall.HasError && matchesCall.HasResponse) {
					foreach(var match in matchesCall.Response.ScheduledPVEMatches) {
						yield return StartCoroutine(RefreshSchedulePVEMatch(parentId, match.Id));
					}
				}
			}
		}
	}

	protected IEnumerator RefreshSchedulePVE (string id) {
		var apiCall = _scheduledPVEClient.GetScheduledPVE(id, null, null);
		yield return this.WaitFor(apiCall);
		if (!apiCall.HasError && apiCall.HasResponse) {
			if(_scheduledPVEs == null) {
				_scheduledPVEs = new Dictionary<string, ScheduledPVE>();
			}
			// Entries are only added or replaced here, never removed, so a PVE dropped on the
			// server stays in the cache.
			_scheduledPVEs[id] = apiCall.Response.ScheduledPVE;
			// The event fires only after the cache is updated, so handlers calling GetScheduledPVE
			// see the new data.
			if(ScheduledPVEUpdated != null) {
				ScheduledPVEUpdated(apiCall.Response.ScheduledPVE);
			}
		}
	}

	protected IEnumerator RefreshSchedulePVEMatch (string parentId, string id) {
		var apiCall = _scheduledPVEClient.GetScheduledPVEMatch(parentId, id, null, null);
		yield return this.WaitFor(apiCall);
		if (!apiCall.HasError && apiCall.HasResponse) {
			if(_scheduledPVEMatches == null) {
				_scheduledPVEMatches = new Dictionary<string, Dictionary<string, ScheduledPVEMatch>>();
			}
			// The inner map is created for a parent on its first match, and is also rebuilt if it
			// holds null.
			if(!_scheduledPVEMatches.ContainsKey(parentId) || _scheduledPVEMatches[parentId] == null) {
				_scheduledPVEMatches[parentId] = new Dictionary<string, ScheduledPVEMatch>();
			}
			_scheduledPVEMatches[parentId][id] = apiCall.Response.ScheduledPVEMatch;
			if(ScheduledPVEMatchUpdated != null) {
				ScheduledPVEMatchUpdated(apiCall.Response.ScheduledPVEMatch);
			}
		}
	}

	protected int ScheduledPVEMatchSortDelegate(ScheduledPVEMatch x, ScheduledPVEMatch y) {
        // Null matches sort before non-null ones; otherwise, for example, ScheduleOrder 1 against
        // 3 gives a negative result, so order 1 comes first.
        if (x == null && y == null) return 0;
        else if (x == null) return -1;
        else if (y == null) return 1;
        else return x.ScheduleOrder.CompareTo(y.ScheduleOrder);
    }
}
