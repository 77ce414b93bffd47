namespace TC.Data
{
    /// <summary>
    /// A data object found by its Id.
    /// </summary>
    public interface IIdReferenceable
    {
        string Id { get; }
    }

    /// <summary>
    /// Marks static game data loaded from the data files.
    /// </summary>
    public interface IDataObject
    {
    }
}
