/// <summary>
/// Sound categories; several match name prefixes of AudioSourceEnum members.
/// </summary>
public enum AudioGroupEnum
{
    BACKBOARD,

    BALLBOUNCE,

    BRICK,

    CROWDBOO,

    CROWDCHEER,

    MUSIC,

    NET,

    SNEAKERS
}
