using System.Collections;
using CoreExtensions;
using OBDALIA.Renrevel.Purchase;

public partial class StoreDialog
{
    /// <summary>
    /// After a purchase: reloads the account (its AccountUpdated event sets the balance label) and
    /// the pack list.
    /// </summary>
    private IEnumerator RefreshAccountData(PurchaseResult<CardPack> result)
    {
        yield return this.WaitFor(_accountService.RefreshAccount());
        yield return this.WaitFor(_inventoryService.RefreshPacks());
    }
}
