/*
 * Base for a named card collection owned by an account. It holds a status, a server-managed flag,
 * props of type TCollectionProps and an array of card references of type TCardReference.
 * Properties can only be assigned by subclasses or by reflection.
 */
using JsonFx.Json;
using System;

namespace OBDALIA.Renrevel.Collection
{
    public abstract class BaseCardCollection<TCollectionProps, TCardReference>
        where TCardReference : OBDALIA.Renrevel.Card.BaseCardReference
    {
        /// <summary>
        /// Name constants exposed for callers; nothing in this class reads them.
        /// </summary>
        public const string DEFAULT = "default";
        public const string ESCROW = "escrow";

        public BaseCardCollection()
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

        public CollectionStatus Status
        {
            get;
            protected set;
        }

        public string Name
        {
            get;
            protected set;
        }

        public TCollectionProps Props
        {
            get;
            protected set;
        }

        public bool ServerManaged
        {
            get;
            protected set;
        }

        /// <summary>
        /// The reference array maps to the JSON name "card_instances" and reads null when absent.
        /// </summary>
        [JsonName("card_instances", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public TCardReference[] CardReferences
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
