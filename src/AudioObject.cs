/*
 * Wraps one AudioSource, or a list of alternative sources when randomize is set, and tracks which
 * of them is active. Randomize or Synchronize chooses activeSource (Synchronize takes the source
 * whose clip matches another object's active one); Play then starts it, and IsPlaying and
 * RemainsPlayingTimeSec read it. Volume fades run as coroutines on the manager's MonoBehaviour, so
 * manager must be set before VolumeChange, and the stored handle lets a new fade or a disable stop
 * the old one. With playOnEnable the object registers itself in AudioManager.Instance.sounds on
 * its first enable. The extension class finds objects in a list by ID, by Equal or by reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioObject : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private List<AudioSource> randomList = new List<AudioSource>();

    public AudioType audioType;
    [SerializeField] private string _id = "";
    public string ID
    {
        get
        {
            // The ID is worked out once and then cached; e.g. a "Door" object with instance ID
            // 1234 gets "Door1234" when playOnEnable is set, so each scene copy is distinct, but
            // plain "Door" otherwise. When useGameObjectNameForID is false, the serialized _id is
            // kept.
            if (!initedID)
            {
                if (useGameObjectNameForID)
                {
                    if (playOnEnable) _id = gameObject.name + gameObject.GetInstanceID();
                    else _id = gameObject.name;
                }

                initedID = true;
            }
           
            return _id;
        }

    }

    public bool randomize;


    public bool collapse;

    public bool useGameObjectNameForID = true; 

    public float collapseTime = 0.5f;

    [Header("Free sounds")]
    public bool playOnEnable = false;//paly if object is active and in scene AudioManager.Instance.sounds
    [HideInInspector] public float lifeTime = 0;


    [HideInInspector]
    public AudioManager manager;
    private bool freeSoundInited = false;
    private bool initedID = false;

    private AudioSource activeSource = null;
    private Coroutine smoothVolumeControl = null;

    private void Awake()
    {
        // Falls back to a source on this GameObject, which becomes the default active source.
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        activeSource = audioSource;
    }

    public void Deactivate()
    {
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        activeSource = audioSource;
        // Only the GameObjects holding the sources are hidden, not this object; Play reactivates
        // the active one.
        if(audioSource != null) audioSource.gameObject.SetActive(false);
        foreach(AudioSource source in randomList)
        {
            source.gameObject.SetActive(false);
        }
    }
    private void OnEnable()
    {
        if(playOnEnable)
        {
            if(!freeSoundInited)
            {
                // The first enable registers this object with the manager exactly once; later
                // enables only replay it. Its pooled clones carry the manager and never register.
                if(AudioManager.Instance != null && manager == null && !AudioManager.Instance.sounds.ContainsInstance(this))
                {
                    freeSoundInited = true;
                    manager = AudioManager.Instance;
                    AudioManager.Instance.sounds.Add(this);
                    AudioManager.PlayAudio(ID, transform.position);
                }
            }
            else AudioManager.PlayAudio(ID, transform.position);
        }
    }
    private void OnDisable()
    {
        // The fade coroutine belongs to the manager, so StopAllCoroutines below cannot reach it
        // and it must be stopped there.
        if(smoothVolumeControl != null && manager != null)
        {
            manager.StopCoroutine(smoothVolumeControl);
            smoothVolumeControl = null;
        }

        StopAllCoroutines();
    }
    public void SetID(string _new_id)
    {
        // Marking the ID as set keeps the lazy getter from overwriting it with the object's name.
        initedID = true;
        _id = _new_id;
    }
    public AudioSource GetActiveAudioSource()
    {
        return activeSource;
    }
    public AudioSource Randomize()
    {
        // With randomize set but randomList empty, the method falls through and leaves
        // activeSource null, so Play does nothing.
        if(randomize)
        {
            if(randomList.Count > 0)
            {
                activeSource = randomList[Random.Range(0, randomList.Count)];
                return activeSource;
            }
        }
        else
        {
            activeSource = audioSource;
            return activeSource;
        }
        activeSource = null;
        return activeSource;
    }
    public AudioSource Synchronize(AudioObject other)
    {
        AudioSource source = other.GetActiveAudioSource();
        if (source != null)
        {
            // A running fade is stopped before the source is switched, because the coroutine keeps
            // writing to activeSource.
            if (smoothVolumeControl != null)
            {
                manager.StopCoroutine(smoothVolumeControl);
                smoothVolumeControl = null;
            }
                

            if (randomize)
            {
                foreach(AudioSource randomSource in randomList)
                {
                    // Sources are matched by clip reference and the first match wins; if none
                    // matches, activeSource ends up null.
                    if(randomSource.clip == source.clip)
                    {
                        activeSource = randomSource;
                        return activeSource;
                    }
                }
                
            }
            else
            {
                if(audioSource.clip == source.clip)
                {
                    activeSource = audioSource;
                    return activeSource;
                }
            }
        }

        activeSource = null;
        return activeSource;
    }

    public void Play()
    {
        lifeTime = 0;
        // The object and the active source's object are both reactivated, since Deactivate may
        // have hidden them.
        if(!gameObject.activeSelf)gameObject.SetActive(true);
        if(activeSource != null)
        {
            activeSource.gameObject.SetActive(true);
            activeSource.enabled = true;
            activeSource.Play();
        }
    }
    public bool IsPlaying()
    {
        // Reports false while the object is inactive, even if the source itself still reports
        // playing.
        return activeSource != null && (gameObject.activeSelf && activeSource.isPlaying);
    }

    public bool Equal(AudioObject other)
    {
        // Only ID and type are compared, so two separate objects with the same ID and type count
        // as equal.
        return ID == other.ID && audioType == other.audioType;
    }



    public void VolumeChange(float targetVolume, float time, bool stop_at_end = false)
    {
        if(smoothVolumeControl != null)
        {
            manager.StopCoroutine(smoothVolumeControl);
        }
        // The coroutine runs on the manager so that it is not cut off by StopAllCoroutines when
        // this object is disabled.
        smoothVolumeControl = manager.StartCoroutine(SmoothVolume(targetVolume, time, stop_at_end));
    }
    private IEnumerator SmoothVolume(float targetVolume, float time, bool stop_at_end = false)
    {
        if (activeSource == null) yield break;

        float timer = 0f;
        float startVolume = activeSource.volume;
        // The timer uses unscaled time, so the fade runs even while Time.timeScale is 0; e.g. from
        // 1 to 0 over 2 s, the volume is 0.5 after 1 s of real time. With time at 0 or less the
        // loop is skipped and the volume is left unchanged.
        while (timer < time)
        {
            if (activeSource == null) break;

            timer += Time.unscaledDeltaTime;

            // Each step waits about one frame of real time before the new volume is applied.
            yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
            activeSource.volume = Mathf.Lerp(startVolume, targetVolume, timer / time);
        }
        if(stop_at_end) {
            if (activeSource != null) activeSource.Stop();
        }

        // Clearing the handle makes VolumeControlIsActive report false once the fade has ended.
        smoothVolumeControl = null;
    }
    public bool VolumeControlIsActive()
    {
        return smoothVolumeControl != null;
    }

    public float RemainsPlayingTimeSec()
    {
        if (activeSource == null) return 0;

        // Clip length minus elapsed lifeTime; e.g. a 3 s clip with lifeTime 1.2 gives 1.8, and the
        // result goes negative once lifeTime passes the length.
        return (activeSource.clip.length - lifeTime);
    }
    public void SetVolume(float volume)
    {
        if(activeSource != null) activeSource.volume = volume;
    }
    /// <summary>
    /// Inside AudioObject, AudioType names this nested enum, so audioType here is Sound or Music.
    /// </summary>
    [System.Serializable]
    public enum AudioType
    {
        Sound = 0,
        Music = 1
    }
}

public static class AudioObject_Extension
{
    /// <summary>
    /// Linear search that returns the first object with a matching ID, or null.
    /// </summary>
    public static AudioObject GetItemByID(this List<AudioObject> list, string _mark)
    {
        foreach(AudioObject obj in list)
        {
            if (obj.ID == _mark) return obj;
        }

        return null;
    }
    public static AudioObject GetEqualItem(this List<AudioObject> list, AudioObject _equal_object)
    {
        foreach(AudioObject obj in list)
        {
            if (obj.Equal(_equal_object)) return obj;
        }

        return null;
    }
    public static bool ContainsInstance(this List<AudioObject> list, AudioObject _instance)
    {
        for(int i = 0; i < list.Count; i++)
        {
            // Compares references rather than IDs, so this tells whether this very component is
            // already in the list.
            if (list[i] == _instance) return true;
        }

        return false;
    }
}
