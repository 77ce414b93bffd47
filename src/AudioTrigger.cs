using UnityEngine;

/// <summary>
/// Trigger an audio effect in the scene (or queue).
/// </summary>
/// <remarks>
/// Can only trigger one <see cref="AudioGroupEnum"/> / <see cref="AudioSourceEnum"/> pair.
/// Not to be used for dynamic clips (e.g. announcers).
/// </remarks>
public class AudioTrigger : MonoBehaviour
{
    #region Properties

    public bool PlaySpecificSound;
    public AudioSourceEnum Sound;

    public bool PlaySoundFromGroup;
    public AudioGroupEnum Group;
    
    public float Delay;

    #endregion

    #region Framework Methods

    /// <summary>
    /// Plays once when the object is created, after the optional delay. If there is no registered
    /// AudioManager it plays nothing.
    /// </summary>
    private void Awake()
    {
        var audioMgr = OBDALIA.ObjectRegistry.Registry.Find<AudioManager>();
        if(audioMgr == null)
        {
            return;
        }

        // Both flags may be set, and then a sound and a group sound both play.
        if(PlaySpecificSound)
        {
            audioMgr.PlaySound(Sound, Delay);
        }

        if(PlaySoundFromGroup)
        {
            audioMgr.PlayGroup(Group, Delay);
        }
    }

    #endregion
}
