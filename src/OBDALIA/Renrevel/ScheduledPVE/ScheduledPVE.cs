/*
 * Data shapes for a scheduled PvE event and for one match within it, as returned by
 * ScheduledPVEClient. Setters are protected, so outside code only reads these values. It changes
 * them on the server through the update operations in ScheduledPVEClient, which send status names
 * in lower case.
 */
using System;
using System.Collections.Generic;
using OBDALIA.Data;
using TC.Data;

namespace OBDALIA.Renrevel.ScheduledPVE
{
    public class ScheduledPVE : IIdReferenceable, IDataObject
    {
        /// <summary>
        /// PENDING is a second name for AWAITING_START: both are 0 and compare equal, so code
        /// testing for one also matches the other.
        /// </summary>
        public enum StatusType
	    {
            AWAITING_START,
            IN_PROGRESS,
            COMPLETED,
            PENDING = AWAITING_START
	    }

        public ScheduledPVE()
        {}

        public string Id { get; protected set; }
        public ScheduledPVEType Type { get; protected set; }
        public StatusType Status { get; protected set; }
        public string Name { get; protected set; }
        public int RegularMatchCount { get; protected set; }
        public int SpecialMatchCount { get; protected set; }
        public int SpecialQualifyingCount { get; protected set; }
        public Dictionary<string, string> Data { get; protected set; }
        public DateTime CreatedAt { get; protected set; }
        public DateTime UpdatedAt { get; protected set; }
    }

    public class ScheduledPVEMatch : IIdReferenceable, IDataObject
    {
        /// <summary>
        /// UPCOMING is 0 and COMPLETED is 1. INPROGRESS is a second name for 0, so an in-progress
        /// match and an upcoming one cannot be told apart by Status.
        /// </summary>
        public enum StatusType
	    {
            UPCOMING,
            COMPLETED,
            INPROGRESS = UPCOMING
	    }

        public ScheduledPVEMatch()
        {}

        public string Id { get; protected set; }
        public ScheduledPVEMatchType Type { get; protected set; }
        public StatusType Status { get; protected set; }
        public int Difficulty { get; protected set; }
        public string Opponent { get; protected set; }
        public string[] OpponentRoster{ get; protected set; }
        public int GameCount { get; protected set; }
        public bool Win { get; protected set; }
        public Dictionary<string, int> Score { get; protected set; }
        public int ScheduleOrder { get; protected set; }
        public DateTime CreatedAt { get; protected set; }
        public DateTime UpdatedAt { get; protected set; }
    }
}
