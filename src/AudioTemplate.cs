/*
 * A pooled player for one AudioData at a time. Setup loads the clip and volume, taking them from a
 * random clip set when there is one, and moves the template under AudioManager2.main; Play then
 * starts it, deferring to the end of the frame if the object first had to be activated.
 * UpdateControl, given a frame's delta time, advances lifeTime and, when fadeTimeSec is positive,
 * fades the sound in at the start and out over the last fadeTimeSec of the clip. The volume is the
 * data volume times the settings, fade and flexible multipliers. Stop, or disabling while the
 * manager exists, clears original so the pool can reuse the template.
 */
using UnityEngine;

public class AudioTemplate : MonoBehaviour
{
    public AudioType audioType;
    public AudioSource audioSource;
    public float fadeTimeSec;
    public AudioTemplate originalTemplate;

    internal bool paused;

    /// <summary>
    /// Holds the multiplier passed to Setup or UpdateVolume, kept so that fades and flexible-volume
    /// changes can rebuild the volume.
    /// </summary>
    internal float settingVolumeMultiplier = 1;
    [HideInInspector]
    public AudioData original;

    [HideInInspector]
    public float lifeTime;
    internal float fadeTimer = 0;
    internal bool stopOnFade = false;

    internal float fadeMultiplier = 1;

    [SerializeField]
    protected float flexibleVolumeMultiplier = 1;

    /// <summary>
    /// A looping source counts as playing even when paused; a paused non-looping one does not, so
    /// GetTemplate may hand it out again.
    /// </summary>
    public virtual bool IsPlaying { get { return gameObject.IsVisible() && ((audioSource.isPlaying && paused == false) || audioSource.loop); } }
    public float SettingVolumeMultiplier { get { return settingVolumeMultiplier; } }
    public bool IsPaused { get { return paused; } }
    public float FlexibleVolumeMultiplier
    {
        get => flexibleVolumeMultiplier;
        set
        {
            // The old value is passed on so the handler can reapply the volume at once.
            float old = flexibleVolumeMultiplier;
            flexibleVolumeMultiplier = value;

            OnChangeFlexibleVolume(old);
        }
    }

    private void OnDisable()
    {
        OnDisableAction();
    }

    /// <summary>
    /// if don't have additional action - don't realise "OnDisable"
    /// </summary>
    internal virtual void OnDisableAction()
    {
        // The reset happens only while AudioManager2.main exists.
        if(AudioManager2.main != null)
        {
            original = null;
            lifeTime = 0;
            fadeTimer = 0;


            if (audioSource.isPlaying) audioSource.Stop();
        }
    }

    /// <summary>
    /// No need to realize Play() !!!
    /// </summary>
    public virtual void Setup(AudioData _data, float multiplier)
    {
        audioSource.Stop();
        audioSource.playOnAwake = false;
        paused = false;

        settingVolumeMultiplier = multiplier;

        original = _data;

        flexibleVolumeMultiplier = 1;

        // A random pick brings its own clip and volume, and an empty clip set falls back to the
        // data's clip.
        if (_data.randomData != null)
        {
            Audio_Setting s = _data.randomData.GetRandom();
            if (s != null)
            {
                audioSource.clip = s.clip;
                audioSource.volume = s.volume * multiplier;
            }
            else
            {
                audioSource.clip = _data.clip;
                audioSource.volume = _data.volume * multiplier;
            }
        }
        else
        {
            audioSource.clip = _data.clip;
            audioSource.volume = _data.volume * multiplier;
        }

        // Both Setup and Stop move the template back under the manager's transform, so it has that
        // one parent between uses.
        if(transform.parent != AudioManager2.main.transform)
        {
            transform.SetParent(AudioManager2.main.transform);
        }
    }

    /// <summary>
    /// Used only with 3D-sounds
    /// </summary>
    /// <param name="useSpecialRadius"></param>
    /// <param name="maxDistance"></param>
    public virtual void SetupMaxDistance(bool useSpecialRadius, float maxDistance)
    {
        if (useSpecialRadius)
        {
            audioSource.maxDistance = maxDistance;
        }
        else
        {
            // Restores the prefab's value, so a reused clone does not keep a radius set by an
            // earlier caller.
            audioSource.maxDistance = originalTemplate.audioSource.maxDistance;
        }
    }
    /// <summary>
    /// Used only with 3D-sounds
    /// </summary>
    /// <param name="useSpecialVR"></param>
    /// <param name="mode"></param>
    public virtual void SetupVolumeRollof(bool useSpecialVR, AudioRolloffMode mode)
    {
        if(useSpecialVR)
        {
            audioSource.rolloffMode = mode;
        }
        else
        {
            audioSource.rolloffMode = originalTemplate.audioSource.rolloffMode;
        }
    }

    public virtual void UpdateVolume(float multiplier)
    {
        if (original == null) return;
        settingVolumeMultiplier = multiplier;

        // The fade multiplier is left out here; when fadeTimeSec is positive, the next
        // UpdateControl puts it back.
        audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier;
    }

    /// <summary>
    /// invoke AFTER Setup(...)
    /// </summary>
    public virtual void Play()
    {
        // A paused template resumes where it stopped instead of restarting.
        if (paused)
        {
            paused = false;
            audioSource.UnPause();
        }
        else
        {
            bool need_end_of_frame = false;

            if (!gameObject.IsVisible())
            {
                gameObject.SetActive(true);
                need_end_of_frame = true;
            }

            // Stop and disabling leave fadeTimer at 0, so this starts the sound silent and
            // UpdateControl fades it in.
            if (fadeTimeSec > 0) audioSource.volume = original.volume * settingVolumeMultiplier * fadeTimer / fadeTimeSec * flexibleVolumeMultiplier;
            lifeTime = 0;
            fadeTimer = 0;
            audioSource.enabled = true;
            if(need_end_of_frame)
            {
                // When the object has just been activated, playback waits until the end of the
                // frame, through AudioManager2.
                AudioManager2.main.StartTimerForEndOfFrame(() =>
                {
                    audioSource.Play();
                });
            }
            else
            {
                audioSource.Play();
            }
        }
    }

    public virtual void Pause()
    {
        if (paused) return;

        paused = true;
        audioSource.Pause();
    }
    public virtual void UnPause()
    {
        if (paused)
        {
            paused = false;
            audioSource.UnPause();
        }
    }

    public virtual void Stop()
    {
        original = null;
        audioSource.Stop();
        audioSource.enabled = false;
        lifeTime = 0;
        fadeTimer = 0;
        stopOnFade = false;
        paused = false;
        if (transform.parent != AudioManager2.main.transform)
        {
            transform.SetParent(AudioManager2.main.transform);
        }

        flexibleVolumeMultiplier = 1;
    }
    public virtual void Fade()
    {
        // Jumps to the start of the fade-out window; e.g. a 10 s clip with a 2 s fade sets
        // lifeTime to 8. The fade-out and the stop come from UpdateControl's fade branch, which
        // runs only when fadeTimeSec is positive.
        lifeTime = original.clip.length - fadeTimeSec;
        stopOnFade = true;
    }


    public virtual void UpdateControl(float deltaTime)
    {
        if (paused || original == null) return;

        // Collapse sounds count lifeTime here unless the fade branch below already counts it.
        if (original.collapse && fadeTimeSec <= 0) lifeTime += deltaTime;

        // Example with a 10 s clip and a 2 s fade: over the first 2 s fadeTimer rises from 0 to 2
        // and the multiplier from 0 to 1. From lifeTime 8 it falls back, reaching 0 near 10 s.
        if (fadeTimeSec > 0)
        {
            lifeTime += deltaTime;
            if (lifeTime > (original.clip.length - fadeTimeSec))
            {
                fadeTimer -= deltaTime;
                fadeMultiplier = Mathf.Clamp(fadeTimer / fadeTimeSec, 0, 1);

                if (fadeTimer <= 0)
                {
                    // Resetting both timers lets a looping clip fade in again on its next pass,
                    // unless stopOnFade ends it here.
                    lifeTime = 0;
                    fadeTimer = 0;

                    if (stopOnFade)
                    {
                        Stop();
                        return;
                    }
                }
            }
            else
            {
                if (fadeTimer < fadeTimeSec)
                {
                    fadeTimer += deltaTime;
                    fadeMultiplier = Mathf.Clamp(fadeTimer / fadeTimeSec, 0, 1);
                }
            }


            audioSource.volume = original.volume * settingVolumeMultiplier * fadeMultiplier * flexibleVolumeMultiplier;

        }
    }

    public virtual void OnChangeFlexibleVolume(float oldValue)
    {
        // Uses the current fade multiplier, so changing the flexible volume mid-fade keeps the
        // fade level.
        audioSource.volume = original.volume * settingVolumeMultiplier * fadeMultiplier * flexibleVolumeMultiplier;
    }
}
