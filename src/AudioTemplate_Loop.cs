/*
 * A looping variant that crossfades between two sources playing the same clip, so the loop has no
 * hard seam. In the last 20% of the clip the second source starts and is raised over half that
 * window. At the midpoint the two references swap, so audioSource always names the source that
 * goes on and audioSource2 the one dying out, which is lowered and then disabled when it stops.
 * Fade here is a straight fade-out that counts fadeTimer up to fadeTimeSec and then calls Stop.
 * Pause remembers which sources were playing, so resuming restarts only those.
 */
using UnityEngine;

public class AudioTemplate_Loop : AudioTemplate
{
    public AudioSource audioSource2;
    [SerializeField]
    private bool startMix = false;
    /// <summary>
    /// Pause sets these only for sources that were playing at the time; UnPause clears them again.
    /// </summary>
    public AudioSource pausedAS1 = null;
    public AudioSource pausedAS2 = null;

    [SerializeField]
    private float mixTimer;
    /// <summary>
    /// Unlike the base class, a paused loop still counts as playing, so the pool does not hand it
    /// out.
    /// </summary>
    public override bool IsPlaying { get { return gameObject.IsVisible() && (audioSource.isPlaying || audioSource2.isPlaying || paused || audioSource.loop); } }

    internal override void OnDisableAction()
    {
        if (AudioManager2.main != null)
        {
            original = null;
            lifeTime = 0;
            fadeTimer = 0;

            mixTimer = 0;

            if (audioSource.isPlaying) audioSource.Stop();
            if (audioSource2.isPlaying) audioSource2.Stop();
        }
    }

    /// <summary>
    /// No need to realize Play() !!!
    /// </summary>
    public override void Setup(AudioData _data, float multiplier)
    {
        audioSource.Stop();
        audioSource.playOnAwake = false;

        audioSource2.Stop();
        audioSource2.playOnAwake = false;
        // The second source stays disabled until a crossfade begins.
        audioSource2.enabled = false;

        settingVolumeMultiplier = multiplier;

        original = _data;

        startMix = false;
        stopOnFade = false;

        flexibleVolumeMultiplier = 1;

        if (_data.randomData != null)
        {
            Audio_Setting s = _data.randomData.GetRandom();
            if (s != null)
            {
                audioSource.clip = s.clip;
                audioSource.volume = s.volume * multiplier;
                // The random pick is made once per Setup, and both sources get the same clip and
                // volume, so every repeat of the loop uses that clip.
                audioSource2.clip = audioSource.clip;
                audioSource2.volume = audioSource.volume;
            }
            else
            {
                audioSource.clip = _data.clip;
                audioSource.volume = _data.volume * multiplier;
                audioSource2.clip = audioSource.clip;
                audioSource2.volume = audioSource.volume;
            }
        }
        else
        {
            audioSource.clip = _data.clip;
            audioSource.volume = _data.volume * multiplier;
            audioSource2.clip = audioSource.clip;
            audioSource2.volume = audioSource.volume;
        }

        if (transform.parent != AudioManager2.main.transform)
        {
            transform.SetParent(AudioManager2.main.transform);
        }
    }
    /// <summary>
    /// Used only with 3D-sounds
    /// </summary>
    /// <param name="useSpecialRadius"></param>
    /// <param name="maxDistance"></param>
    public override void SetupMaxDistance(bool useSpecialRadius, float maxDistance)
    {
        if (useSpecialRadius)
        {
            audioSource.maxDistance = maxDistance;
            audioSource2.maxDistance = maxDistance;
        }
        else
        {
            audioSource.maxDistance = originalTemplate.audioSource.maxDistance;
            // Copies from the first source, which has just taken the prefab's value.
            audioSource2.maxDistance = audioSource.maxDistance;
        }
    }
    /// <summary>
    /// Used only with 3D-sounds
    /// </summary>
    /// <param name="useSpecialVR"></param>
    /// <param name="mode"></param>
    public override void SetupVolumeRollof(bool useSpecialVR, AudioRolloffMode mode)
    {
        if (useSpecialVR)
        {
            audioSource.rolloffMode = mode;
            audioSource2.rolloffMode = mode;
        }
        else
        {
            audioSource.rolloffMode = originalTemplate.audioSource.rolloffMode;
            audioSource2.rolloffMode = audioSource.rolloffMode;
        }
    }

    public override void UpdateVolume(float multiplier)
    {
        if (original == null) return;
        settingVolumeMultiplier = multiplier;

        // The next UpdateControl reapplies the crossfade and fade volumes.
        audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier;
        audioSource2.volume = audioSource.volume;

    }

    /// <summary>
    /// invoke AFTER Setup(...)
    /// </summary>
    public override void Play()
    {
        if (paused)
        {
            paused = false;
            if (pausedAS1 != null) pausedAS1.UnPause();
            if (pausedAS2 != null) pausedAS2.UnPause();
        }
        else
        {
            bool need_end_of_frame = false;

            if (!gameObject.IsVisible())
            {
                gameObject.SetActive(true);
                need_end_of_frame = true;
            }

            lifeTime = 0;
            fadeTimer = 0;
            startMix = false;
            audioSource.enabled = true;
            // A fresh start runs only the first source, with the crossfade state cleared.
            audioSource2.enabled = false;
            mixTimer = 0;

            if (need_end_of_frame)
            {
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

    public override void Pause()
    {
        if (paused) return;

        paused = true;
        if (audioSource.isPlaying)
        {
            pausedAS1 = audioSource;
            audioSource.Pause();
        }
        if (audioSource2.isPlaying)
        {
            pausedAS2 = audioSource2;
            audioSource2.Pause();
        }
    }
    public override void UnPause()
    {
        if (paused)
        {
            paused = false;
            if (pausedAS1 != null) pausedAS1.UnPause();
            if (pausedAS2 != null) pausedAS2.UnPause();
            pausedAS1 = pausedAS2 = null;
        }
    }

    public override void Stop()
    {
        original = null;
        audioSource.Stop();
        audioSource2.Stop();
        audioSource.enabled = false;
        audioSource2.enabled = false;
        lifeTime = 0;
        fadeTimer = 0;
        mixTimer = 0;
        startMix = false;
        paused = false;
        stopOnFade = false;
        if (transform.parent != AudioManager2.main.transform)
        {
            transform.SetParent(AudioManager2.main.transform);
        }

        flexibleVolumeMultiplier = 1;
    }
    public override void Fade()
    {
        // The fade-out counts up from 0; e.g. with fadeTimeSec 1.5, the volume is half after 0.75
        // s. With fadeTimeSec 0, the next UpdateControl stops the template at once.
        fadeTimer = 0;
        stopOnFade = true;
    }


    public override void UpdateControl(float deltaTime)
    {
        if (paused || original == null) return;
        // lifeTime follows the playback position of the source further along (during a crossfade
        // the old one, until it stops), so it resets on every loop.
        lifeTime = audioSource2.isPlaying ? Mathf.Max(audioSource.time, audioSource2.time) : audioSource.time;

        // The crossfade window is 20% of the clip; e.g. a 10 s clip gives timeSec 2 and
        // halfTimeSec 1. The window opens at lifeTime 8, the second source is raised until 9, and
        // the references then swap while the old source is lowered until its clip ends at 10.
        float mixFraction = 0.2f;

        float timeSec = original.clip.length * mixFraction;

        float temp_fade_multiplier = 1;

        if (stopOnFade)
        {
            fadeTimer += deltaTime;

            if (fadeTimer < fadeTimeSec)
            {
                // Example: with fadeTimeSec 2 and fadeTimer 0.5, the multiplier is 0.75.
                temp_fade_multiplier = (1 - (fadeTimer / fadeTimeSec));
                audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier * temp_fade_multiplier;
            }
            else
            {
                Stop();
                return;
            }
        }


        if (lifeTime >= original.clip.length - timeSec)
        {
            float halfTimeSec = timeSec * 0.5f;
            mixTimer += deltaTime;

            // First half of the window: the second source starts almost silent and ramps up over
            // halfTimeSec.
            if (lifeTime < original.clip.length - halfTimeSec)
            {
                if (!startMix)
                {
                    mixTimer = 0;
                    startMix = true;
                    audioSource2.enabled = true;
                    audioSource2.volume = 0.05f;
                    // While fading out, no new source is started, so the loop ends together with
                    // the fade.
                    if(!stopOnFade)audioSource2.Play();
                }
                else
                {
                    // The ramp runs from mixTimer 0 up to halfTimeSec; e.g. halfway through the
                    // first half of the window, the second source is at half volume.
                    audioSource2.volume = original.volume * settingVolumeMultiplier * (mixTimer / halfTimeSec) * flexibleVolumeMultiplier;
                    if (stopOnFade) audioSource2.volume *= temp_fade_multiplier;
                }
            }
            else
            {
                if (startMix)
                {
                    startMix = false;
                    var as1 = audioSource;
                    audioSource = audioSource2;
                    audioSource2 = as1;
                    // The source that goes on takes the full volume here, since its ramp has just
                    // finished.
                    audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier * temp_fade_multiplier;
                }

                // The old source falls from full volume to 0 as mixTimer goes from halfTimeSec to
                // timeSec.
                audioSource2.volume = original.volume * settingVolumeMultiplier * (1.0f - (mixTimer - halfTimeSec) / halfTimeSec) * flexibleVolumeMultiplier;
                if (stopOnFade) audioSource2.volume *= temp_fade_multiplier;
            }
        }

        // Once the old source ends, it is disabled and lifeTime is read again from the source that
        // goes on, so the next window is measured from its position.
        if (audioSource2.enabled == true && audioSource2.isPlaying == false)
        {
            lifeTime = audioSource.time;
            audioSource2.enabled = false;
        }
    }

    public override void OnChangeFlexibleVolume(float oldValue)
    {
        audioSource.volume = original.volume * settingVolumeMultiplier * flexibleVolumeMultiplier;
        // Passing zero reapplies the fade and crossfade volumes without advancing any timer.
        UpdateControl(0);
    }
}
