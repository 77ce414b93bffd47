/*
 * Maps a named trigger to a sound. Known trigger names resolve to either a single audio source or
 * a random-group entry on the registered AudioManager; other names play nothing.
 */
using UnityEngine;

public class AnimatorTriggers : MonoBehaviour {

    public void PlayAudio(string name)
    {
        // If no AudioManager is registered, the call does nothing and no sound plays.
        var audioMgr = OBDALIA.ObjectRegistry.Registry.Find<AudioManager>();
        if (audioMgr == null)
            return;

        var src = AudioSourceEnum.BALLBOUNCE01;
        var group = AudioGroupEnum.BALLBOUNCE;
        // Only one of these two flags is set by a matching case, and that flag picks which of src
        // or group is used. An unknown name leaves both false and nothing plays.
        bool isSingle = false;
        bool isGroup = false;
        switch (name)
        {
            case "Ball_Hit_Rim":
                isGroup = true;
                group = AudioGroupEnum.BRICK;
                break;
            case "Ball_Hit_Net":
                isGroup = true;
                group = AudioGroupEnum.NET;
                break;
            case "Ball_Hit_Backboard":
                isGroup = true;
                group = AudioGroupEnum.BACKBOARD;
                break;
            case "Ball_Hit_Court":
                isGroup = true;
                group = AudioGroupEnum.BALLBOUNCE;
                break;
            case "PlayerDefense_Hit_Ball":
                isSingle = true;
                src = AudioSourceEnum.BLOCKHITBALL;
                break;
            case "Block_Ice_Shatter":
                isSingle = true;
                src = AudioSourceEnum.BLOCKICESHATTER;
                break;
            case "HoopScore":
                isSingle = true;
                src = AudioSourceEnum.HOOPUNSTOPPABLE;
                break;
            default:
                break;
        }

        // A single-sound case takes precedence here, though no case sets both flags.
        if (isSingle)
            audioMgr.PlaySound(src);
        else if (isGroup)
            audioMgr.PlayGroup(group);
    }

}
