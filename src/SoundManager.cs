/*
 * Plays music and sound effects loaded from Resources, as a single instance that survives scene
 * loads. Music uses one looping AudioSource made on first use. Effects share a pool of child
 * AudioSources: an idle one is reused, and a new one is added only when all are busy. Each
 * effect's requested volume is kept beside its source, so muting can zero the volumes and unmuting
 * can restore them.
 */
using UnityEngine;
using System.Collections.Generic;


public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public const string SOUND_BGM_PATH = "Sounds/BGM/";
    public const string SOUND_SFX_PATH = "Sounds/SFX/";

    AudioSource _BGMAudioSource;
    bool _IsBGMMuted;
    bool _IsSFXMuted;
    List<ClipData> _SFXAudioSources = new List<ClipData>();
    float _DefaultBGMVolume = 1f;
    float _DefaultSFXVolume = 1f;

    void Awake()
    {
        // The first instance is kept; any later one destroys its own object.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {


    }


    public void PlayBGM(string clipname, float volume)
    {
        string clippath = SOUND_BGM_PATH + clipname;
        // A missing clip loads as null, and the source then plays nothing.
        AudioClip clip = Resources.Load(clippath, typeof(AudioClip)) as AudioClip;

        if (_BGMAudioSource == null)
        {
            GameObject bgm = new GameObject();
            bgm.transform.parent = transform;

            AudioSource audioSource = bgm.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            _BGMAudioSource = audioSource;
            _BGMAudioSource.loop = true;
        }

        _BGMAudioSource.gameObject.name = "BGM " + clipname;
        _BGMAudioSource.clip = clip;
        _DefaultBGMVolume = volume;
        // The requested volume is stored even while muted, so unmuting restores it.
        _BGMAudioSource.volume = _IsBGMMuted ? 0 : _DefaultBGMVolume;
        _BGMAudioSource.Play();
    }

    public void StopBGM()
    {
        if (_BGMAudioSource != null)
        {
            _BGMAudioSource.Stop();
        }
    }

    public void PlaySFX(string clipname)
    {
        if (clipname == string.Empty)
        {
            return;
        }

        // Uses the default effect volume.
        PlaySFX(clipname, _DefaultSFXVolume);
    }

    public void PlaySFX(string clipname, float volume)
    {
        if (clipname == string.Empty)
        {
            return;
        }

        string clipPath = SOUND_SFX_PATH + clipname;
        AudioClip clip = Resources.Load(clipPath, typeof(AudioClip)) as AudioClip;

        // The clip is assigned after a source is chosen, so a reused source drops whatever clip it
        // last played.
        int availableSFXSource = SearchAvilableSFXAudioSource();

        if (availableSFXSource == -1)
        {
            availableSFXSource = CreateNewSFX(clipname, volume, false, availableSFXSource);
        }

        _SFXAudioSources[availableSFXSource].Audio.gameObject.name = "SFX " + clipname;
        _SFXAudioSources[availableSFXSource].Audio.clip = clip;
        _SFXAudioSources[availableSFXSource].Volume = volume;
        _SFXAudioSources[availableSFXSource].Audio.volume = _IsSFXMuted ? 0 : volume;
        // This overload always plays the effect once.
        _SFXAudioSources[availableSFXSource].Audio.loop = false;
        _SFXAudioSources[availableSFXSource].Audio.Play();
    }

    public void PlaySFX(string clipname, float volume, bool isloop)
    {
        if (clipname == string.Empty)
        {
            return;
        }

        string clipPath = SOUND_SFX_PATH + clipname;
        AudioClip clip = Resources.Load(clipPath, typeof(AudioClip)) as AudioClip;

        int availableSFXSource = SearchAvilableSFXAudioSource();

        // A looping effect keeps its source playing, so that source is not reused until
        // StopSFXByClipName stops it.
        if (availableSFXSource == -1)
        {
            availableSFXSource = CreateNewSFX(clipname, volume, isloop, availableSFXSource);
        }

        Debug.Log("loop " + availableSFXSource);
        _SFXAudioSources[availableSFXSource].Audio.gameObject.name = "SFX " + clipname;
        _SFXAudioSources[availableSFXSource].Audio.clip = clip;
        _SFXAudioSources[availableSFXSource].Audio.loop = isloop;
        _SFXAudioSources[availableSFXSource].Volume = volume;
        _SFXAudioSources[availableSFXSource].Audio.volume = _IsSFXMuted ? 0 : volume;
        _SFXAudioSources[availableSFXSource].Audio.Play();
    }

    public void StopSFXByClipName(string clipname)
    {
        for (int listIndex = 0; listIndex < _SFXAudioSources.Count; ++listIndex)
        {
            // AudioClip.name is the asset's name without its Resources folder, so a name passed
            // with a subfolder will not match; every source holding a matching clip is stopped.
            if (_SFXAudioSources[listIndex].Audio != null && _SFXAudioSources[listIndex].Audio.clip != null && _SFXAudioSources[listIndex].Audio.clip.name == clipname)
            {
                _SFXAudioSources[listIndex].Audio.Stop();
            }
        }
    }

    /// <summary>
    /// Adds a child source to the pool and returns its index, the last one in the list; the
    /// incoming index is not read.
    /// </summary>
    int CreateNewSFX(string clipname, float volume, bool isLoop, int availableSFXSource)
    {
        string clipPath = SOUND_SFX_PATH + clipname;
        AudioClip clip = Resources.Load(clipPath, typeof(AudioClip)) as AudioClip;

        GameObject sfx = new GameObject();
        sfx.transform.parent = transform;

        AudioSource audioSource = sfx.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.playOnAwake = false;
        audioSource.loop = isLoop;

        ClipData data = new ClipData();
        data.Audio = audioSource;
        data.Volume = volume;
        _SFXAudioSources.Add(data);

        availableSFXSource = _SFXAudioSources.Count - 1;

        return availableSFXSource;
    }

    /// <summary>
    /// Returns the first pooled source that is not playing, or -1 when the pool is empty or every
    /// source is busy.
    /// </summary>
    int SearchAvilableSFXAudioSource()
    {
        for (int i = 0; i < _SFXAudioSources.Count; ++i)
        {
            if (_SFXAudioSources[i].Audio.isPlaying == false)
            {
                return i;
            }
        }
        return -1;
    }

    public void SetMuteBGM(bool value)
    {
        // A repeated call with the same value changes nothing.
        if (_IsBGMMuted == value)
        {
            return;
        }

        // With no music source yet, only the flag is stored; PlayBGM applies it later.
        if (_BGMAudioSource == null)
        {
            _IsBGMMuted = value;
            return;
        }

        _IsBGMMuted = value;

        if (_IsBGMMuted)
        {
            // The live volume is saved before zeroing so that unmuting restores it.
            _DefaultBGMVolume = _BGMAudioSource.volume;
            _BGMAudioSource.volume = 0;
        }
        else
        {
            _BGMAudioSource.volume = _DefaultBGMVolume;
        }
    }

    public void SetMuteSFX(bool value)
    {
        if (_IsSFXMuted == value)
        {
            return;
        }

        // With no pooled sources, only the flag is kept; PlaySFX applies it to later effects.
        if (_SFXAudioSources.Count == 0)
        {
            _IsSFXMuted = value;
            return;
        }

        _IsSFXMuted = value;

        // Unmuting restores each source's own stored volume rather than a shared default.
        for (int i = 0; i < _SFXAudioSources.Count; ++i)
        {
            if (_IsSFXMuted)
            {
                _SFXAudioSources[i].Audio.volume = 0;
            }
            else
            {
                _SFXAudioSources[i].Audio.volume = _SFXAudioSources[i].Volume;
            }
        }
    }
}
