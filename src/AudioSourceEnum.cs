/// <summary>
/// Lists individual sound clips by name, including numbered variants of bounces, bricks, crowd
/// reactions and sneakers, so code can pick one specific clip. Members take implicit values from
/// zero in declaration order.
/// </summary>
public enum AudioSourceEnum
{
    BACKBOARD01,

    BACKBOARD02,

    BALLBOUNCE01,

    BALLBOUNCE02,

    BALLBOUNCE03,

    BALLBOUNCE04,

    BALLTRAIL,

    BLOCKBUFF,

    BLOCKHITBALL,

    BLOCKICESHATTER,

    BRICK01,

    BRICK02,

    BRICK03,

    BRICK04,

    BRICK05,

    BRICK06,

    BUFFHIT,

    BUFFWHOOSH,

    BUTTONCLICK,

    CRIMSONENERGY,

    CROWDAMBIENT,

    CROWDBOO1,

    CROWDBOO2,

    CROWDBOO3,

    CROWDCHEER1,

    CROWDCHEER2,

    CROWDCHEER3,

    FIREBALLTRAIL,

    GAMEHIPHOPMUSIC,

    HOOPSCORE,

    HOOPUNSTOPPABLE,

    ICEBUILDUP,

    INTROHIPHOPMUSIC,

    LIGHTNINGSTRIKE,

    LOSE,

    MAGENTAENERGY,

    METERHIT,

    METERHIT2,

    METERMISS,

    METERSTOP,

    PURPLESMOKE,

    QUARTEREND,

    REDFIRE,

    SNEAKERS1,

    SNEAKERS2,

    SNEAKERS3,

    SNEAKERS4,

    SNEAKERS5,

    SNEAKERS6,

    SNEAKERS7,

    SNEAKERS8,

    SWISH01,

    SWISH02,

    TEALLIGHTNING,

    TRANSITIONTOEXPLOSION,

    TUTORIALWHOOSH,

    /// <summary>
    /// Appending after this member keeps every existing value; inserting earlier renumbers all
    /// later members.
    /// </summary>
    WIN
}
