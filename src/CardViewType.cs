/// <summary> Defines all card view types.</summary>
public enum CardViewType
{
    /// <summary> Specifies a full size card view.</summary>
    Full,

    /// <summary> Specifies a condenesed card view.</summary>
    Condensed,

    /// <summary> Specifies a diamond styled card view.</summary>
    Diamond,

    /// <summary> Specifies a deck slot styled card view.</summary>
    DeckSlot
}
