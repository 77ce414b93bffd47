/*
 * Three shapes for market offers: an abstract offer record with props of the caller's type, a
 * metadata record of limit, record counts and offset, and a mutable filter. Offer and metadata
 * properties are read-only outside their types, while every filter property has a public setter.
 */
using System;
using JsonFx.Json;
using OBDALIA.Serialization;

namespace OBDALIA.Renrevel.Market
{
    /// <summary>
    /// The protected constructor lets only subclasses create offers; Props carries data of type
    /// TData.
    /// </summary>
    public abstract class BaseMarketOffer<TData>
    {
        protected BaseMarketOffer()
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

        public string CardInstanceId
        {
            get;
            protected set;
        }

        public MarketOfferStatus Status
        {
            get;
            protected set;
        }

        public MarketOfferType OfferType
        {
            get;
            protected set;
        }

        public MarketOrderType OrderType
        {
            get;
            protected set;
        }

        public TData Props
        {
            get;
            protected set;
        }

        public int Amount
        {
            get;
            protected set;
        }

        /// <summary>
        /// Unlike the other properties, these two have private setters, so even subclasses can't
        /// assign them.
        /// </summary>
        public DateTime CreatedAt
        {
            get;
            private set;
        }

        public DateTime UpdatedAt
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Read-only paging figures; all four integers read 0 until set.
    /// </summary>
    public class MarketOfferResponseMetadata
    {
        public MarketOfferResponseMetadata()
        {
        }

        public int Limit
        {
            get;
            protected set;
        }

        public int NumRecords
        {
            get;
            protected set;
        }

        public int TotalRecords
        {
            get;
            protected set;
        }

        public int Offset
        {
            get;
            protected set;
        }
    }

    /// <summary>
    /// A new filter has Limit and Offset at 0, both flags false, string fields null, and enum-typed
    /// fields at their types' defaults. Nothing here checks ranges, so negative Limit or Offset
    /// values are kept as given.
    /// </summary>
    public class MarketOfferFilter
    {
        public MarketOfferFilter()
        {
        }

        public MarketOfferType OfferType
        {
            get;
            set;
        }

        public MarketOrderType OrderType
        {
            get;
            set;
        }

        public MarketOfferStatus Status
        {
            get;
            set;
        }

        public string CardId
        {
            get;
            set;
        }

        public string CardInstanceId
        {
            get;
            set;
        }

        public string AccountId
        {
            get;
            set;
        }

        /// <summary>
        /// ExcludeMine and MetadataOnly are plain flags; nothing in this class ties them to
        /// AccountId.
        /// </summary>
        public bool ExcludeMine
        {
            get;
            set;
        }

        public MarketOfferSortField SortField
        {
            get;
            set;
        }

        public MarketOfferSortDir SortDir
        {
            get;
            set;
        }

        public int Limit
        {
            get;
            set;
        }

        public int Offset
        {
            get;
            set;
        }

        public bool MetadataOnly
        {
            get;
            set;
        }
    }
}
