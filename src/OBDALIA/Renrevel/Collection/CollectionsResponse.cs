/*
 * Response wrappers for collection calls: one holds a single collection, one holds an array, and
 * the deletion response has no fields at all. The generic constraints tie the collection type to
 * its props and card reference types, matching BaseCardCollection's parameters.
 */
using JsonFx.Json;
using OBDALIA.Serialization;

namespace OBDALIA.Renrevel.Collection
{
    public class CollectionResponse<TCardCollection, TCardCollectionProps, TCardReference>
        where TCardCollection : BaseCardCollection<TCardCollectionProps, TCardReference>
        where TCardReference : OBDALIA.Renrevel.Card.BaseCardReference
    {
        public CollectionResponse()
        {
        }

        public TCardCollection Collection
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Collections stays null if the payload lacks it; its private setter can only be reached by
    /// reflection.
    /// </summary>
    public class CollectionsResponse<TCardCollection, TCardCollectionProps, TCardReference>
        where TCardCollection: BaseCardCollection<TCardCollectionProps, TCardReference>
        where TCardReference : OBDALIA.Renrevel.Card.BaseCardReference
    {
        public CollectionsResponse()
        {
        }

        public TCardCollection[] Collections
        {
            get;
            private set;
        }
    }

    public class CollectionsDeletionResponse
    {
        public CollectionsDeletionResponse()
        {
        }
    }        
}
