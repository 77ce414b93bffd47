/*
 * Base for a match record pairing two account ids, each with per-account data of type
 * TMatchAccountData, plus the game id, an awaiting flag and timestamps. Only subclasses can create
 * one, because the constructor is protected.
 */
using JsonFx.Json;
using System;

namespace OBDALIA.Renrevel.Multiplayer
{
    public abstract class BaseMatch<TMatchAccountData>
    {
        protected BaseMatch()
        {
        }

        public string Id
        {
            get;
            protected set;
        }

        public string GameId
        {
            get;
            protected set;
        }

        public string Account1Id
        {
            get;
            protected set;
        }

        public TMatchAccountData Account1Data
        {
            get;
            protected set;
        }

        public string Account2Id
        {
            get;
            protected set;
        }

        public TMatchAccountData Account2Data
        {
            get;
            protected set;
        }

        /// <summary>
        /// Maps to the JSON name "awaiting_match" and reads false until set.
        /// </summary>
        [JsonName("awaiting_match", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public bool AwaitingOpponent
        {
            get;
            protected set;
        }

        /// <summary>
        /// Reads DateTime.MinValue when the payload has no match time.
        /// </summary>
        public DateTime MatchedAt
        {
            get;
            protected set;
        }

        public DateTime CreatedAt
        {
            get;
            protected set;
        }

        public DateTime UpdatedAt
        {
            get;
            protected set;
        }
    }
}
