/*
 * States a card reference can hold: packed, opened or deleted.
 */
namespace OBDALIA.Renrevel.Card
{
    public enum CardReferenceStatus
    {
        PACKED,
        OPENED,
        DELETED
    }
}
