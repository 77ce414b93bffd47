/*
 * Status values for a card collection: active or deleted.
 */
using OBDALIA.Renrevel.Card;

namespace OBDALIA.Renrevel.Collection
{
    public enum CollectionStatus
    {
        ACTIVE,
        DELETED
    }
}
