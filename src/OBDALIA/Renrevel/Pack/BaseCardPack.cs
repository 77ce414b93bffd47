/*
 * Base for a card pack record owned by an account and tied to a card series, with a status, an
 * opened time and timestamps. Setters are protected, and any time left unset reads
 * DateTime.MinValue.
 */
using JsonFx.Json;
using System;

namespace OBDALIA.Renrevel.Pack
{
    public abstract class BaseCardPack
    {
        public BaseCardPack()
        {
        }

        public string Id
        {
            get;
            protected set;
        }

        public string CardSeriesId
        {
            get;
            protected set;
        }

        public PackStatus Status
        {
            get;
            protected set;
        }

        public string AccountId
        {
            get;
            protected set;
        }

        public DateTime OpenedAt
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
