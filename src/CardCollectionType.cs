/// <summary>
/// NONE is zero, so it is the value of any unassigned field of this type.
/// </summary>
public enum CardCollectionType
{
    /// <summary> The card type for none </summary>
    NONE,

    /// <summary> The card type for player cards </summary>
    PLAYER,

    /// <summary> The card type for action cards </summary>
    ACTION,

    /// <summary> The card type for both </summary>
    MIXED
}
