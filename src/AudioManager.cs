/*
 * Plays sound prefabs loaded from Resources, each named by an AudioSourceEnum whose name is
 * matched against the serialized source list to find its path, and keeps mixer volumes in step
 * with PlayerPrefs. Awake must run first: it creates the dictionary that remembers the last
 * instance played per enum, and it applies saved or default music and effect volumes to the mixer.
 * Each PlaySound or PlayGroup call instantiates a prefab under this object. One-shots destroy
 * themselves after their clip, while loops fade in, are tracked in a list, and end through the
 * fade-out, stop or kill methods. Groups pick one member at random and play it like a single
 * sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public class AudioManager : MonoBehaviour
{
	/// <summary>
	/// Serves both as the PlayerPrefs key and as the name of the exposed mixer parameter, so the
	/// saved and the applied music volume share one name.
	/// </summary>
	public const string BACKGROUND_MUSIC_KEY = "BgmVolume";
	public const string SFX_KEY = "SfxVolume";


	[Serializable]
	public class ManagedAudioSourceGroup
	{

		public string group;
		public List<string> groupMembers;
	}

	[Serializable]
	public class ManagedAudioSource
	{

		public string audioSource;
		public string path;

	}

	/// <summary>
	/// Serialized config mapping group names to member source names; lookups compare these strings
	/// against enum names, so spelling must match exactly.
	/// </summary>
	[SerializeField]
	List<ManagedAudioSourceGroup> _audioGroups = new List<ManagedAudioSourceGroup>();
	/// <summary>
	/// Serialized config mapping each source name to a Resources prefab path; the first entry whose
	/// name matches an enum wins.
	/// </summary>
	[SerializeField]
	List<ManagedAudioSource> _audioSources = new List<ManagedAudioSource>();

	/// <summary>
	/// Holds only the most recent instance per enum, so fades and IsSoundPlaying act on the last
	/// copy started, not on earlier ones.
	/// </summary>
	private Dictionary<AudioSourceEnum, AudioSource> _audioSourceDict;

	/// <summary>
	/// Loops currently tracked; duplicates are detected by GameObject name, so a second copy of a
	/// tracked loop is not started.
	/// </summary>
	private List<AudioSource> _loopingAudioSources = new List<AudioSource>();
	public AudioMixer MasterAudio;

	public float PurgeTime = 2.0f;

    /// <summary>
    /// Mixer values applied and saved by Awake when PlayerPrefs holds no value for the matching
    /// key.
    /// </summary>
    public float DefaultStartingMusicVol = -25.0f;
    public float DefaultStartingSFXVol = -15.0f;

    public int SourceCount
    {
        get { return _audioSources.Count; }
    }

    public int GroupCount
    {
        get { return _audioGroups.Count; }
    }

    // Use this for initialization
    public void Awake ()
	{
		_audioSourceDict = new Dictionary<AudioSourceEnum, AudioSource>();

        //set volumes to PlayerPrefs
		if (PlayerPrefs.HasKey(BACKGROUND_MUSIC_KEY))
		{
		    var volume = PlayerPrefs.GetFloat(BACKGROUND_MUSIC_KEY, DefaultStartingMusicVol);
		    MasterAudio.SetFloat(BACKGROUND_MUSIC_KEY, volume);
		}
		else
		{
			// First run: the default is written so later reads find a saved value.
			MasterAudio.SetFloat(BACKGROUND_MUSIC_KEY, DefaultStartingMusicVol);
			PlayerPrefs.SetFloat(BACKGROUND_MUSIC_KEY, DefaultStartingMusicVol);
		}

		if (PlayerPrefs.HasKey(SFX_KEY))
		{
		    var volume = PlayerPrefs.GetFloat(SFX_KEY, DefaultStartingSFXVol);
		    MasterAudio.SetFloat(SFX_KEY, volume);

        }
		else
		{
			MasterAudio.SetFloat(SFX_KEY, DefaultStartingSFXVol);
			PlayerPrefs.SetFloat(SFX_KEY, DefaultStartingSFXVol);
		}
	}

    #region Music/Sound Volume Fades

	public void FadeMusicVolume(float toVolume, float duration = 0)
	{		
		// Cancels any music fade still running, found by the id FadeSound assigns, so the earlier
		// tween stops writing the parameter before the new one starts.
		DOTween.Kill("FadeSoundTween_" + BACKGROUND_MUSIC_KEY);
		FadeSound(BACKGROUND_MUSIC_KEY, toVolume, duration);
	}
	public void FadeSound(string soundType, float to, float duration)
	{
		float volume;
		// Starts from the mixer's current value, tweens a local copy and pushes it to the mixer on
		// each update.
		MasterAudio.GetFloat(soundType, out volume);

        DOTween.To(() => volume, x => volume = x, to, duration)
		.OnUpdate(() =>
		{
			MasterAudio.SetFloat(soundType, volume);
		})
		.SetId("FadeSoundTween_" + soundType);
	}
	
	#endregion

    #region Play/Stop/Fade Sounds

    public AudioSource PlaySound(AudioSourceEnum audioSourceEnum)
    {
        return PlaySound(audioSourceEnum, true);
    }

    public AudioSource PlaySound(AudioSourceEnum audioSourceEnum, bool allowMultiple)
    {
        return PlaySound(audioSourceEnum, allowMultiple, 0f);
    }

    /// <summary>
    /// Plays sound and destroys
    /// </summary>
    /// <param name="delay">Seconds to wait before playing</param>
    public AudioSource PlaySound(AudioSourceEnum audioSourceEnum, float delay)
    {
        return PlaySound(audioSourceEnum, true, delay);
    }

    /// <summary>
    /// Instantiates AudioSource GameObject and Plays AudioSource. If Loop, keep track of AudioSources.
    /// </summary>
    /// <param name="allowMultiple">Whether or not you are allowing multiple instances of the same sound to play at the same time</param>
    /// <param name="delay">Seconds to wait before playing</param>
    public AudioSource PlaySound(AudioSourceEnum audioSourceEnum, bool allowMultiple, float delay)
    {
        string path = GetAudioSourcePath(audioSourceEnum);
        //create the audiosource
        GameObject go = Resources.Load(path) as GameObject;
        // A prefab that fails to load logs a warning and returns null.
        if (!go)
        {
            Debug.LogWarning("Could not load AudioSource");
            return null;
        }
        if (!allowMultiple)
        {
            // With allowMultiple false, any existing child whose name without the (Clone) suffix
            // equals the prefab name is returned instead of a new copy, whether or not it is still
            // playing.
            var sources = GetComponentsInChildren<AudioSource>();
            foreach (var source in sources)
            {
                var cleanName = source.gameObject.name.Replace("(Clone)", string.Empty).Trim();
                if (cleanName == go.name)
                {
                    return source;
                }
            }
        }

        GameObject newGO = (GameObject)ObjMgr.Instance.Instantiate(go, null, new Vector3());
        // Parenting under the manager lets the allowMultiple scan above find this instance later.
        newGO.transform.SetParent(this.transform); //assign it to audiomanager
        AudioSource audio = newGO.GetComponent<AudioSource>();

        // Loop instances are compared by name with tracked loops; a match destroys the fresh copy
        // and returns the tracked one.
        if (audio.loop && IsPlayingLoopingSound(audio))
        {
            Debug.Log("*** Loop already playing. Early out.");
            ObjMgr.Instance.Destroy(newGO);
            return _loopingAudioSources.Find(a => a.name == audio.name);
        }
		
        // Overwrites any earlier instance stored for this enum.
        _audioSourceDict[audioSourceEnum] = audio;
        //play said audio
        PlayAndDestroy(audio, delay);
        return audio;
    }

    /// <summary>
    /// Plays AudioSource and if loop keeps track of it
    /// </summary>
    private void PlayAndDestroy(AudioSource audioSource, float delay = 0.0f)
    {
        // Loops start silent and fade to full volume over three seconds further down.
        if (audioSource.loop)
        {
            audioSource.volume = 0;
        }

        // Negative delays are treated as zero.
        delay = Mathf.Max(delay, 0f);

        // Instantiation already started a playOnAwake source, so it is stopped to let PlayDelayed
        // control the start; with playOnAwake and no delay nothing is called because it is already
        // playing.
        if (audioSource.playOnAwake && delay > 0)
        {
            audioSource.Stop();
        }
        else if (!audioSource.playOnAwake && delay == 0)
        {
            audioSource.Play();
        }
        if (delay > 0)
        {
            audioSource.PlayDelayed(delay);
        }
        if (audioSource.loop)
        {
            _loopingAudioSources.Add(audioSource);
            FadeAudio(audioSource, 1f, 3f);
        }
        else
        {
            // One-shots are destroyed once clip and delay have elapsed: a 1.5 s clip with a 0.5 s
            // delay is removed after 2 s.
            ObjMgr.Instance.Destroy(audioSource.gameObject, audioSource.clip.length + delay); //destroy if not a loop
        }
    }

    private bool IsPlayingLoopingSound(AudioSource audioSource)
    {
        // Matches by name rather than reference, so a new instance of an already looping prefab
        // counts as playing.
        foreach (AudioSource audio in _loopingAudioSources)
        {
            if (audio.name == audioSource.name)
                return true;
        }
        return false;
    }

    public void FadeOutLoopAndKill(AudioSourceEnum audioSourceEnum, float duration = 0)
    {
        StartCoroutine(FadeOutLoopAndKillCo(audioSourceEnum, duration));
    }

    private IEnumerator FadeOutLoopAndKillCo(AudioSourceEnum audioSourceEnum, float duration)
    {
        if (!_audioSourceDict.ContainsKey(audioSourceEnum))
            yield break;

        AudioSource audioSource = _audioSourceDict[audioSourceEnum];
        // A duration of -1 stops and destroys the loop at once without fading.
        if (duration == -1)
        {
            StopLoopingSound(audioSource);
            yield break;
        }
        FadeAudio(audioSource, 0, duration);
        // Waits 0.4 s past the fade before destroying: a 2 s fade destroys the source after 2.4 s.
        yield return new WaitForSeconds(duration + 0.4f);
        StopLoopingSound(audioSource);
    }

    public void FadeAudio(AudioSourceEnum audioSourceEnum, float to, float duration)
    {
        // Enums that were never played are ignored.
        if (!_audioSourceDict.ContainsKey(audioSourceEnum))
            return;

        AudioSource audioSource = _audioSourceDict[audioSourceEnum];
        FadeAudio(audioSource, to, duration);
    }

    public void FadeAudio(AudioSource audio, float to, float duration)
    {
        if (audio == null)
        {
            return;
        }

        float newVolume = audio.volume;

        // Linear tween from the source's current volume; the tween id is built from the source's
        // GameObject name.
        DOTween.To(() => newVolume, x => newVolume = x, to, duration)
            .OnUpdate(() =>
            {
                audio.volume = newVolume;
            })
            .SetEase(Ease.Linear)
            .SetId("FadeAudio_" + audio.name);
    }

    public void StopLoopingSound(AudioSource audioSource)
    {
        for (int i = 0; i < _loopingAudioSources.Count; ++i)
        {
            // Compares by reference; only the first match is destroyed and untracked, and a source
            // not in the list is left alone.
            if (audioSource.Equals(_loopingAudioSources[i]))
            {
                ObjMgr.Instance.Destroy(audioSource.gameObject);
                _loopingAudioSources.RemoveAt(i);
                break;
            }
        }
    }

    public void StopAllLooping()
    {
        // Stops each loop and drops it from tracking without destroying it, unlike
        // KillAllLoopingSounds; an untracked stopped loop no longer blocks a new copy of the same
        // sound.
        while (_loopingAudioSources.Count != 0)
        {
            _loopingAudioSources[0].Stop();
            _loopingAudioSources.RemoveAt(0);
        }
    }

    #endregion

    #region Groups

    public AudioSource PlayGroup(AudioGroupEnum audioGroup, bool allowMultiple, float delay)
    {
        var audioSourceEnum = GetAudioSourceFromGroup(audioGroup);
        // -1 is the sentinel for an empty, unknown or unparsable group.
        if (audioSourceEnum == (AudioSourceEnum)(-1))
            return null;

        return PlaySound(audioSourceEnum, allowMultiple, delay);
    }
    
    public AudioSource PlayGroup(AudioGroupEnum audioSourceEnum)
    {
        return this.PlayGroup(audioSourceEnum, true);
    }

    public AudioSource PlayGroup(AudioGroupEnum audioSourceEnum, bool allowMultiple)
    {
        return this.PlayGroup(audioSourceEnum, allowMultiple, 0f);
    }

    public AudioSource PlayGroup(AudioGroupEnum audioSourceEnum, float delay)
    {
        return this.PlayGroup(audioSourceEnum, true, delay);
    }

    #endregion

    #region Actions

    public ManagedAudioSourceGroup GetGroup(int index)
    {
        // Returns a copy with its own member list, so callers can edit it without changing the
        // serialized config; an index outside the list throws.
        var newGroup = new ManagedAudioSourceGroup();
        newGroup.group = _audioGroups[index].group;
        newGroup.groupMembers = new List<string>();
        for (int i = 0; i < _audioGroups[index].groupMembers.Count; i++)
        {
            newGroup.groupMembers.Add(_audioGroups[index].groupMembers[i]);
        }
        return newGroup;
    }

    public string GetName(int index, bool isGroup)
    {
        if (!isGroup)
        {
            // An index at or past the end gives null rather than throwing.
            if (index < _audioSources.Count)
            {
                return _audioSources[index].audioSource;
            }
        }
        else
        {
            if (index < _audioGroups.Count)
            {
                return _audioGroups[index].group;
            }
        }
        return null;
    }

    private string GetAudioSourcePath(AudioSourceEnum sourceEnum)
    {
        string path = null;

        for (int i = 0; i < _audioSources.Count; i++)
        {
            // Matches on the enum's name; with no match the path stays null.
            if (_audioSources[i].audioSource == sourceEnum.ToString())
            {
                path = _audioSources[i].path;
                break;
            }
        }

        return path;
    }

    AudioSourceEnum GetAudioSourceFromGroup(AudioGroupEnum gEnum)
    {
        // Starts as an empty group so an unknown group name falls into the null-members check
        // below.
        var group = new ManagedAudioSourceGroup();
        int i;
        for (i = 0; i < _audioGroups.Count; ++i)
        {
            if (_audioGroups[i].group == gEnum.ToString())
            {
                group = _audioGroups[i];
                break;
            }
        }

        if (group.groupMembers == null || group.groupMembers.Count == 0)
        {
            Debug.LogWarning("This AudioGroup is empty, or does not exist");
            return (AudioSourceEnum)(-1);
        }
        // Random.Range with ints excludes the upper bound, so with three members the index is 0, 1
        // or 2, each equally likely.
        string sourceString = group.groupMembers[UnityEngine.Random.Range(0, group.groupMembers.Count)];
        // A member name that is not an enum name is logged and gives -1.
        if (Enum.IsDefined(typeof(AudioSourceEnum), sourceString))
        {
            return (AudioSourceEnum)Enum.Parse(typeof(AudioSourceEnum), sourceString);
        }
        else
            Debug.LogWarning("There was a problem finding one of the sounds");
        return (AudioSourceEnum)(-1);
    }

    public void KillAllLoopingSounds()
    {
        //kill all looping sounds
        while (_loopingAudioSources.Count > 0)
        {
            ObjMgr.Instance.Destroy(_loopingAudioSources[0].gameObject);
            _loopingAudioSources.RemoveAt(0);
        }
    }

    #endregion

    public bool IsSoundPlaying(AudioSourceEnum audioSourceEnum)
    {
        // The null check covers calls before Awake; a destroyed source compares equal to null in
        // Unity, so finished one-shots report false.
        if (_audioSourceDict != null && _audioSourceDict.ContainsKey(audioSourceEnum))
        {
            var audioSource = _audioSourceDict[audioSourceEnum];
            return audioSource != null && audioSource.isPlaying;
        }

        return false;
    }
}
