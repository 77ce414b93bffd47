using System.Collections.Generic;
using TC.Data;

/// <summary>
/// The loaded collection of static data objects of a type.
/// </summary>
public static class ScriptableObjectCollection
{
    public static IEnumerable<T> GetContents<T>()
    {
        return DataCache.Find<T>();
    }
}
