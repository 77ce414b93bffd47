/*
 * Base for a card reference record that links an account to a card id, with its own id, a status
 * and timestamps. All setters are protected, and unset timestamps read DateTime.MinValue.
 */
using System;

namespace OBDALIA.Renrevel.Card
{
    public abstract class BaseCardReference
    {
        public BaseCardReference()
        {
        }

        public string Id
        {
            get;
            protected set;
        }

        public string AccountId
        {
            get;
            protected set;
        }

        public string CardId
        {
            get;
            protected set;
        }

        public CardReferenceStatus Status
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
