using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Item;
using OBDALIA.Renrevel.Pack;
using OBDALIA.Renrevel.Player;
using OBDALIA.Renrevel.Purchase;
using TC.Types;
using UnityEngine;

/// <summary>
/// Common data for the result of every purchase
/// </summary>
public class Purchase<TCardPack> where TCardPack : BaseCardPack {
    /// <summary>
    /// A result is passed only on success; failed and cancelled purchases leave it null.
    /// </summary>
    public Purchase( PurchaseStatus status, PurchaseResult<TCardPack> result = null ) {
        Status = status;
        Result = result;
    }

    /// <summary>
    /// Status of the purchase
    /// </summary>
    public PurchaseStatus Status {
        get;
        protected set;
    }

    /// <summary>
    /// The purchase result, will only be non-null if there is a succcessful purchase
    /// </summary>
    public PurchaseResult<TCardPack> Result {
        get;
        protected set;
    }
}
