/// <summary>
/// Closes the generic inventory interface over the client's pack, collection and reference types.
/// </summary>
public interface IInventoryService : IInventoryService<CardPack, CardCollection, CardCollectionProps, CardReference>
{
}
