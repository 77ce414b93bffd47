/*
 * Closes the generic inventory service over the account and card types, and adds no members of its
 * own.
 */
#pragma warning disable 168

namespace OBDALIA.Renrevel.Inventory
{
    using UnityEngine;

    using OBDALIA.ObjectRegistry;
    using TC.Serialization;

    public class InventoryService
        : InventoryService<global::Account, CardPack, CardCollection, CardCollectionProps, CardReference>,
            ObjectRegistry.IService, IInventoryService
    {
    }
}
