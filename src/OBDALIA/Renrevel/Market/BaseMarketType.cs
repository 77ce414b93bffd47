/*
 * Market enums for offer sort direction and field, offer status, offer side and order kind. Each
 * starts with NONE, so a default-initialised field reads as NONE.
 */
namespace OBDALIA.Renrevel.Market
{
    public enum MarketOfferSortDir
    {
        NONE,
        ASC,
        DESC
    }

    public enum MarketOfferSortField
    {
        NONE,
        CREATED_AT,
        CLOSED_AT,
        AMOUNT
    }

    public enum MarketOfferStatus
    {
        NONE,
        OPEN,
        CLOSED,
        CANCELED
    }

    public enum MarketOfferType
    {
        NONE,
        ALL,
        BID,
        ASK
    }

    public enum MarketOrderType
    {
        NONE,
        MARKET,
        LIMIT,
        VENDOR
    }
}
