/*
 * A separate audio singleton that groups AudioData entries into AudioList sets by AudioType, each
 * set with its own pool of AudioTemplate players. Playing by ID finds the data in a set of the
 * given type, or in the first set holding it. It then takes a template from that set, sets it up
 * with the type's volume multiplier and plays it. Update advances every playing template and,
 * about every five seconds, starts a random music track if no music template is playing, recording
 * chosen tracks in lastMusic. Multipliers come from PlayerData when it exists.
 */
using System.Collections.Generic;
using UnityEngine;

#region AudioType
/// <summary>
/// Only Music uses the music multiplier. Sound, UI and World all share the sound multiplier through
/// GetVolumeMultiplier.
/// </summary>
public enum AudioType
{
    Sound, Music, UI, World
}
#endregion

public class AudioManager2 : MonoBehaviour
{
    #region Call/Events

    #region Instance
    private static AudioManager2 instance;
    public static AudioManager2 main { get { return instance; } }
    #endregion

    #region Unity
    private void Awake()
    {
        // A duplicate removes only its component. The first instance keeps main.
        if (instance == null)
            instance = this;
        else
            Destroy(this);
    }

    /// <summary>
    /// Calls LoadAudioData on every clip of every set, so clip data is loaded before its first
    /// play.
    /// </summary>
    public void PreLoadClips()
    {
        for (int i = 0; i < audioSet.Count; i++)
        {
            for (int j = 0; j < audioSet[i].audioList.Count; j++)
            {
                audioSet[i].audioList[j].clip.LoadAudioData();
            }
        }
    }

    private void Start()
    {
        // Without PlayerData, sounds play at full volume and music is muted with a multiplier of
        // 0.
        if(PlayerData.Instance != null)
        {
            soundVolumeMultiplier = PlayerData.Instance.Sound;
            musicVolumeMultiplier = PlayerData.Instance.Music;
        }
        else
        {
            soundVolumeMultiplier = 1;
            musicVolumeMultiplier = 0;
        }
    }

    private void Update()
    {
        for(int i = 0; i < audioSet.Count; i ++)
        {
            List<AudioTemplate> pool = audioSet[i].pool;

            for(int j = 0; j < pool.Count; j ++)
            {
                // Only playing templates are advanced, each by this frame's delta time.
                if (pool[j].IsPlaying)
                    pool[j].UpdateControl(Time.deltaTime);
            }
        }

        // The timer starts at 5, and 5 > 5 is false. The first check therefore runs on the second
        // frame, then again each time more than 5 s have accumulated.
        if(musicChangeControlTimer > 5f)
        {
            musicChangeControlTimer = 0f;
            BackgroundMusicControl();
        }
        else
        {
            musicChangeControlTimer += Time.deltaTime;
        }
    }
    #endregion

    /// <summary>
    /// Press button sound
    /// </summary>
    public static void PlayClick()
    {
        // Plays the entry with ID click from the UI set.
        main.PlayAudio("click", AudioType.UI);
    }

    /// <summary>
    /// Call after player volume change
    /// </summary>
    public void UpdateVolumeSettings(float sounds, float music)
    {
        // This overload applies the given values only when PlayerData is absent. With PlayerData
        // present it returns without changing anything.
        if (PlayerData.Instance != null)
            return;

        soundVolumeMultiplier = sounds;
        musicVolumeMultiplier = music;

        for (int i = 0; i < audioSet.Count; i++)
        {
            // Each set gets the multiplier for its own type, which is pushed to every template in
            // its pool, playing or not.
            float V = GetVolumeMultiplier(audioSet[i].type);

            for(int j = 0; j < audioSet[i].pool.Count; j ++)
            {
                audioSet[i].pool[j].UpdateVolume(V);
            }
        }
    }

    /// <summary>
    /// Call after player volume change
    /// </summary>
    public void UpdateVolumeSettings()
    {
        // The mirror of the overload above: it runs only when PlayerData exists and reads the
        // values from it.
        if (PlayerData.Instance == null)
            return;

        soundVolumeMultiplier = PlayerData.Instance.Sound;
        musicVolumeMultiplier = PlayerData.Instance.Music;

        for (int i = 0; i < audioSet.Count; i++)
        {
            float V = GetVolumeMultiplier(audioSet[i].type);

            for (int j = 0; j < audioSet[i].pool.Count; j++)
            {
                audioSet[i].pool[j].UpdateVolume(V);
            }
        }
    }

    public float GetVolumeMultiplier(AudioType type)
    {
        switch (type)
        {
            case AudioType.Music:
                return musicVolumeMultiplier;
            default:
                return soundVolumeMultiplier;
        }
    }

    /// <summary>
    /// Play audio by name in the pool of its type
    /// </summary>
    public AudioTemplate PlayAudio(string id)
    {
        // Sets are searched in list order. The first match calls the typed overload, which
        // searches again from the first set of that type. An ID found nowhere returns null.
        AudioData data = null;
        AudioType type = AudioType.UI;

        for (int i = 0; i < audioSet.Count; i++)
        {
            List<AudioData> list = audioSet[i].audioList;

            for (int j = 0; j < list.Count; j++)
            {
                if (list[j].ID == id)
                {
                    data = list[j];
                    type = audioSet[i].type;
                    return PlayAudio(id, type);
                }
            }

            if (data != null)
                break;
        }

        return null;
    }

    /// <summary>
    /// Play audio by ID in defined pool
    /// </summary>
    public AudioTemplate PlayAudio(string id, AudioType type)
    {
        AudioList set = null;
        AudioData data = GetAudioData(id, type, ref set);
        return PlayAudio(data, type, set);
    }

    public AudioData GetAudioData(string id, AudioType type)
    {
        AudioList set = null;
        return GetAudioData(id, type, ref set);
    }

    /// <summary>
    /// Scans every set of the requested type, and set ends as the set holding the match. When
    /// nothing matches, set is reset to null along with the result, so data and set are always both
    /// null or both non-null.
    /// </summary>
    public AudioData GetAudioData(string id, AudioType type, ref AudioList set)
    {
        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == type)
            {
                set = audioSet[i];
                List<AudioData> list = audioSet[i].audioList;
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j].ID == id)
                    {
                        return list[j];
                    }
                }
            }
        }

        set = null;
        return null;
    }

    /// <summary>
    /// Play audio with defined properties
    /// </summary>
    public AudioTemplate PlayAudio(AudioData data, AudioType type, AudioList set)
    {
        // A null data returns before set is used. Data marked collapse is refused while its set
        // still reports a collapsed template for it.
        if (data == null)
            return null;

        //Do not collapse
        if (data.collapse && set.GetCollapsedTemplate(data) != null)
            return null;

        //Clone
        AudioTemplate template = set.GetTemplate(transform);

        // A set that cannot supply a template makes the play request return null.
        if (template == null)
            return null;

        // Example: a Music set with a music multiplier of 0.5 scales the data's volume by 0.5 in
        // Setup, while a World set uses the sound multiplier.
        float mult = GetVolumeMultiplier(type);

        template.Setup(data, mult);

        template.Play();
        return template;
    }

    public AudioTemplate PlayAudioInWorld(string id, AudioType type, Vector3 pos)
    {
        AudioTemplate template = PlayAudio(id, type);

        if(template != null)
        {
            // The template is moved after Play has already started it inside PlayAudio.
            template.transform.position = pos;
        }

        return template;
    }

    /// <summary>
    /// Returns as soon as any music template is playing. A new track starts only when every music
    /// pool is silent.
    /// </summary>
    private void BackgroundMusicControl()
    {
        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == AudioType.Music)
            {
                List<AudioTemplate> audios = audioSet[i].pool;
                for (int j = 0; j < audios.Count; j++)
                {
                    if (audios[j].IsPlaying)
                        return;
                }
            }
        }

        NextMusicTrack(false);
    }

    public void NextMusicTrack(bool checkPlayingMusic)
    {
        // Passing true stops all playing music first, so the forced next track does not overlap
        // the current one.
        if (checkPlayingMusic)
        {
            for (int i = 0; i < audioSet.Count; i++)
            {
                if (audioSet[i].type == AudioType.Music)
                {
                    List<AudioTemplate> audios = audioSet[i].pool;
                    for (int j = 0; j < audios.Count; j++)
                    {
                        if (audios[j].IsPlaying)
                            audios[j].audioSource.Stop();
                    }
                }
            }
        }


        for (int i = 0; i < audioSet.Count; i++)
        {
            if (audioSet[i].type == AudioType.Music)
            {
                // Only the first Music set is used. GetRandomData receives the history by ref, and
                // the chosen data is appended to it afterwards.
                AudioData data = audioSet[i].GetRandomData(ref lastMusic);
                PlayAudio(data, AudioType.Music, audioSet[i]);
                lastMusic.Add(data);
                break;
            }
        }
    }
    #endregion

    #region Serialize
    public List<AudioList> audioSet = new List<AudioList>();
    #endregion
    #region Control variable
    private float soundVolumeMultiplier = 1f;
    private float musicVolumeMultiplier = 1f;
    /// <summary>
    /// Starting at 5 makes the first music check run almost at once instead of after five seconds.
    /// </summary>
    private float musicChangeControlTimer = 5f;
    private List<AudioData> lastMusic = new List<AudioData>();
    #endregion
}


#region Classes
[System.Serializable]
public class AudioData
{
    /// <summary>
    /// The ID is the clip's name, so two entries sharing a clip also share an ID and lookups return
    /// the first.
    /// </summary>
    public string ID
    {
        get
        {
            return clip.name;
        }
    }
    public AudioClip clip;
    public bool collapse;
    public float collapseTime;

    /// <summary>
    /// Base volume from 0 to 1, multiplied by the type's multiplier in Setup.
    /// </summary>
    [Range(0f, 1f)]
    public float volume = 1;
    public AudioRandomClips randomData;
}
#endregion
