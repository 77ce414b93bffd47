/*
 * Common base for account objects, holding id, profile, ranking, match token and timestamps behind
 * protected setters. BaseLocalAccount extends it with data, token, device ids, currencies and
 * provider entries. A timestamp that was never set reads DateTime.MinValue.
 */
using JsonFx.Json;
using System;

namespace OBDALIA.Renrevel.Account
{
    public abstract class BaseAccount
    {
        public BaseAccount()
        {
        }

        public string Id
        {
            get;
            protected set;
        }

        public AccountProfile Profile
        {
            get;
            protected set;
        }

        public AccountRanking Ranking
        {
            get;
            protected set;
        }

        public string MatchToken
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
