/*
 * Singleton that plays sounds by ID. Each request looks up a template AudioObject in sounds and
 * may refuse it under the collapse rule. It then reuses an idle pooled clone of that template or
 * instantiates a new one, copies settings from the template, scales volume by PlayerData's player
 * settings and plays it. Update adds playing time to each clone's lifeTime, which the collapse
 * check compares with collapseTime. Static wrappers do nothing without an instance, and delayed
 * variants go through StartTimer. Background music keeps one currentMusic clone that fades out
 * while the next track fades in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AudioManager : MonoBehaviour
{
    #region static variable
    /// <summary>
    /// The first AudioManager to run Awake claims this slot. Every later one removes only its own
    /// component and leaves the templates alone.
    /// </summary>
    private static AudioManager instance;
    public static AudioManager Instance { get { return instance; } }
    #endregion

    #region variable
    #region serialized
    /// <summary>
    /// Templates looked up by ID. They are deactivated in Awake and only ever cloned into
    /// audioPool, never played themselves.
    /// </summary>
    public List<AudioObject> sounds = new List<AudioObject>();
    #endregion
    #region reference
    private GameObject clones_root;
    /// <summary>
    /// Clones made by GetAudioFromPool. Entries can turn null once Unity destroys them, and
    /// CheckNullreferences prunes those.
    /// </summary>
    public List<AudioObject> audioPool = new List<AudioObject>();
    #endregion
    #region other
    public float autoBlandingSec = 1f;
    /// <summary>
    /// The clone returned by PlayAudioSmooth for background music. PlayBackgroundMusic fades it out
    /// before replacing it.
    /// </summary>
    private AudioObject currentMusic;
    #endregion
    #endregion

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            // Destroy(this) removes only this component, not its GameObject. The return keeps the
            // duplicate from rewiring or deactivating the shared templates.
            Destroy(this);
            return;
        }

        foreach(var audio in sounds)
        {
            audio.manager = this;
            audio.Deactivate();
        }
    }

    private void Update()
    {
        for(int i = 0; i < audioPool.Count; i ++)
        {
            if (audioPool[i] == null)
                continue;

            // lifeTime grows only while a clone is playing, so NeedCollapse measures playing time
            // rather than time since creation.
            if (audioPool[i].IsPlaying())
            {
                audioPool[i].lifeTime += Time.deltaTime;
            }
        }
    }

    #region Static
    /// <summary>
    /// Play audio from sound pool
    /// </summary>
    /// <param name="_id"> Sound id </param>
    public static void PlayAudio(string _id)
    {
        if(Instance != null)
            Instance.PlayAudioByID(_id);
    }

    /// <summary>
    /// Play audio from sound pool with customized delay
    /// </summary>
    /// <param name="_id"> Sound id </param>
    public static void PlayAudio(string _id, float delay)
    {
        // A delay of zero or less plays immediately inside StartTimer. Otherwise the play waits
        // for a coroutine on the instance.
        if(Instance != null)
            Instance.StartTimer(delay, () => Instance.PlayAudioByID(_id));
    }

    /// <summary>
    /// Play audio from sound pool
    /// </summary>
    /// <param name="_id"> Sound id </param>
    public static void PlayAudio(string _id, Vector3 point)
    {
        if (Instance != null)
            Instance.PlayAudioInPoint(_id, point);
    }

    /// <summary>
    /// Play audio from sound pool with customized delay
    /// </summary>
    /// <param name="_id"> Sound id </param>
    public static void PlayAudio(string _id, Vector3 point, float delay)
    {
        if (Instance != null)
            Instance.StartTimer(delay, () => Instance.PlayAudioInPoint(_id, point));
    }
    #endregion

    /// <summary>
    /// Play audio from sound pool
    /// </summary>
    /// <param name="_id"> Sound id </param>
    public void PlayAudioByID(string _id)
    {
        // An unknown ID yields null and nothing plays.
        AudioObject original = AudioObject_Extension.GetItemByID(sounds, _id);

        if (original == null)
            return;

        //Do not collapse
        if (NeedCollapse(original))
            return;
        
        AudioObject audio = GetAudioFromPool(original);
        // Randomize runs on the template before Synchronize copies from the template to the clone.
        // If Randomize changes the template, this order is what lets the clone receive the new
        // values.
        original.Randomize();
        audio.Synchronize(original);
        // Volume is set after Synchronize, so whatever Synchronize copied is overwritten with the
        // template volume times the player setting.
        UpdateAudioVolume(audio, original);
        audio.Play();
    }

    /// <summary>
    /// Play audio from sound pool
    /// </summary>
    /// <param name="_id"> Sound id </param>
    public void PlayAudioInPoint(string _id, Vector3 point)
    {
        AudioObject original = AudioObject_Extension.GetItemByID(sounds, _id);

        if (original == null)   
            return;

        //Do not collapse
        if (NeedCollapse(original))
            return;

        AudioObject audio = GetAudioFromPool(original);
        original.Randomize();
        audio.Synchronize(original);
        UpdateAudioVolume(audio, original);
        // The position is set before Play, so the clone starts sounding at the requested point.
        audio.transform.position = point;
        audio.Play();
    }

    /// <summary>
    /// Destroyed entries are collected first and removed after the loop, because removing inside
    /// the index loop would skip the next entry. Clones that are alive but idle are deactivated.
    /// </summary>
    private void CheckNullreferences()
    {
        List<AudioObject> nulled = new List<AudioObject>();

        for (int i = 0; i < audioPool.Count; i++)
        {
            if (audioPool[i] == null)
            {
                nulled.Add(audioPool[i]);
                continue;
            }

            if(!audioPool[i].IsPlaying())
            {
                audioPool[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < nulled.Count; i++)
        {
            audioPool.Remove(nulled[i]);
        }
    }

    private AudioObject GetAudioFromPool(AudioObject original)
    {
        // Pruning first matters because the loop below calls Equal on every entry without a null
        // check.
        CheckNullreferences();

        foreach (AudioObject audio in audioPool)
        {
            // Only an idle clone that matches the template is reused. A busy one forces a new
            // clone, so overlapping plays of one sound each get their own clone.
            if (audio.Equal(original) && !audio.IsPlaying())
                return audio;
        }

        // The pool root is created lazily on the first clone, named AudioPool and placed at the
        // origin.
        if (clones_root == null)
        {
            clones_root = new GameObject();
            clones_root.name = "AudioPool";
            clones_root.transform.position = Vector3.zero;
        }

        //Create clone
        AudioObject clone = Instantiate(original, clones_root.transform);
        // The clone carries the template's ID. PlayBackgroundMusic later compares currentMusic.ID
        // with the requested ID.
        clone.SetID(original.ID);
        audioPool.Add(clone);
        
        return clone;
    }

    /// <summary>
    /// Returns true only for a template marked collapse while a matching clone is playing with
    /// lifeTime under collapseTime. Example: with collapseTime 0.3, a request while a clone has
    /// played 0.1 s is dropped. At 0.35 s a second clone is allowed.
    /// </summary>
    private bool NeedCollapse(AudioObject original)
    {
        if (!original.collapse)
            return false;

        foreach (AudioObject audio in audioPool)
        {
            if (audio == null)
                continue;

            if (audio.Equal(original) && audio.IsPlaying() && audio.lifeTime < original.collapseTime)
                return true;
        }

        return false;
    }

    private void UpdateAudioVolume(AudioObject audio, AudioObject original)
    {
        // If either object has no active AudioSource, the clone's volume is left unchanged.
        AudioSource originalSource = original.GetActiveAudioSource();
        AudioSource audioSource = audio.GetActiveAudioSource();
        if (originalSource == null || audioSource == null)
            return;

        // The branch follows the clone's audioType, and any type other than Sound or Music keeps
        // its current volume. Example: template volume 0.8 with a Sound setting of 0.5 gives 0.4.
        switch (audio.audioType)
        {
            case (AudioObject.AudioType.Sound):
                audioSource.volume = originalSource.volume * PlayerData.Instance.Sound;
                break;
            case (AudioObject.AudioType.Music):
                audioSource.volume = originalSource.volume * PlayerData.Instance.Music;
                break;
        }
    }

    private void UpdateAudioVolume(AudioObject audio)
    {
        // Finds the template equal to the clone. A clone with no matching template keeps its
        // volume.
        AudioObject original = AudioObject_Extension.GetEqualItem(sounds, audio);
        if(original != null)
        {
            UpdateAudioVolume(audio, original);
        }
    }

    /// <summary>
    /// Reapplies player volume to every pooled clone of the given type after settings change.
    /// </summary>
    public void UpdateVolume(AudioObject.AudioType audioType)
    {
        foreach(var audio in audioPool)
        {
            if(audio.audioType == audioType)
            {
                UpdateAudioVolume(audio);
            }
        }
    }

    #region Coroutines
    /// <summary>
    /// Creates Action with delay 
    /// </summary>
    /// <param name="time"> Delay time </param>
    /// <param name="action"> Action you want to call after delay </param>
    public Coroutine StartTimer(float time, UnityAction action)
    {
        // Zero or negative delays run the action at once, with no coroutine.
        if (action == null)
            return null;
        if (time <= 0)
        {
            action();
            return null;
        }

        // The returned Coroutine lets a caller stop the delayed action. It is null when the action
        // ran at once or was null.
        return StartCoroutine(Timer_Coroutine(time, action));
    }

    /// <summary>
    /// Realises delay
    /// </summary>
    private IEnumerator Timer_Coroutine(float time, UnityAction action)
    {
        // WaitForSeconds counts scaled time, so the delay does not advance while Time.timeScale is
        // 0.
        yield return new WaitForSeconds(time);
        if (action != null)
            action();
    }
    #endregion

    #region Background music
    /// <summary>
    /// Call background music to play
    /// </summary>
    public static void PlayMusic(string _id)
    {
        // Calling PlayMusic with only an ID resolves to this overload, which uses a 2 s fade-out
        // and a 2 s fade-in.
        if (Instance != null)
            Instance.PlayBackgroundMusic(_id, 2, 2);
    }

    /// <summary>
    /// Call background music to play
    /// </summary>
    public static void PlayMusic(string _id, float lastTrackFadeTime = 2f, float volumeUpTime = 2f)
    {
        if (Instance != null)
            Instance.PlayBackgroundMusic(_id, lastTrackFadeTime, volumeUpTime);
    }

    /// <summary>
    /// Turn off background music
    /// </summary>
    public static void StopMusic(float lastTrackFadeTime = 2f)
    {
        if(Instance != null && Instance.currentMusic != null)
        {
            // Fades the current track to zero over lastTrackFadeTime. currentMusic stays assigned,
            // so a later PlayBackgroundMusic with the same ID checks IsPlaying before replaying.
            Instance.currentMusic.VolumeChange(0f, lastTrackFadeTime, true);
        }
    }

    /// <summary>
    /// Call background music to play
    /// </summary>
    public void PlayBackgroundMusic(string _id, float lastTrackFadeTime = 2f, float volumeUpTime = 2f)
    {
        // The same track that is still playing is not restarted. The same ID whose clone has
        // stopped is played again.
        if (currentMusic != null && currentMusic.IsPlaying() && currentMusic.ID == _id)
            return;

        //Turn off playing music
        if (currentMusic != null)
        {
            // The old track's fade-out runs alongside the new track's fade-in, giving a crossfade.
            currentMusic.VolumeChange(0f, lastTrackFadeTime, true);
        }
        //Turn on new track
        currentMusic = PlayAudioSmooth(_id, volumeUpTime);
    }

    /// <summary>
    /// Play track with volume animation
    /// </summary>
    public AudioObject PlayAudioSmooth(string _id, float time = 2f)
    {
        //Find track
        AudioObject original = AudioObject_Extension.GetItemByID(sounds, _id);

        if (original == null)
            return null;

        // No collapse check is made here, so a track always gets a clone when its template exists.
        AudioObject audio = GetAudioFromPool(original);
        original.Randomize();
        audio.Synchronize(original);
        // The clone starts at volume 0 and VolumeChange ramps it to the player-scaled template
        // volume over time.
        audio.SetVolume(0f);
        audio.VolumeChange(CustomizedOriginalVolume(audio), time, false);
        audio.Play();

        return audio;
    }

    /// <summary>
    /// Get Original volume from some source and replace it according to player settings
    /// </summary>
    public float CustomizedOriginalVolume(AudioObject audio)
    {
        // Returns 0 for a null clone, a missing template or a missing AudioSource. The 0.5 default
        // survives only for types other than Sound and Music. Example: template volume 0.6 with a
        // Music setting of 0.5 gives 0.3.
        if(audio == null)
            return 0;

        AudioObject original = AudioObject_Extension.GetEqualItem(sounds, audio);

        if (original == null)
            return 0;

        var activeAudioSource = original.GetActiveAudioSource();

        if (activeAudioSource == null)
            return 0;

        float customizedVolume = 0.5f;

        switch (audio.audioType)
        {
            case (AudioObject.AudioType.Sound):
                customizedVolume = activeAudioSource.volume * PlayerData.Instance.Sound;
                break;
            case (AudioObject.AudioType.Music):
                customizedVolume = activeAudioSource.volume * PlayerData.Instance.Music;
                break;
        }

        return customizedVolume;
    }

    /// <summary>
    /// Make volume in specified percent
    /// </summary>
    public void MusicVolumeToPercent(float targetPercent, float time)
    {
        if (currentMusic == null)
            return;

        // targetPercent is a fraction of the customized volume. Example: 0.5 with a customized
        // volume of 0.3 fades to 0.15.
        currentMusic.VolumeChange(CustomizedOriginalVolume(currentMusic) * targetPercent, time, false);
    }

    /// <summary>
    /// Make customized volume
    /// </summary>
    public void MusicRecoverVolume()
    {
        if (currentMusic == null)
            return;

        // Restores the full player-scaled volume over a fixed 2 s.
        currentMusic.VolumeChange(CustomizedOriginalVolume(currentMusic), 2f, false);
    }
    #endregion
}
