/// <summary>
/// Holds a collection's type and team id, settable only from constructors or subclasses.
/// </summary>
public class CardCollectionProps
{
    /// <summary>
    /// Leaves CollectionType at its enum default and TeamId null.
    /// </summary>
    public CardCollectionProps()
    {
        
    }

    protected CardCollectionProps(CardCollectionType collectionType)
    {
        CollectionType = collectionType;
    }

    public CardCollectionProps(CardCollectionType collectionType, string teamId)
        : this(collectionType)
    {
        TeamId = teamId;
    }

    public CardCollectionType CollectionType { get; protected set; }

    public string TeamId { get; protected set; }
}
