/*
 * Drives both audio managers through the World base class, building templates, clips and sound
 * objects with small helpers and then checking volumes, pooling, collapse windows, fades, loops
 * and music rotation as Run advances time. AudioManager2 plays AudioData from typed AudioList sets
 * through pooled AudioTemplate objects, while the older AudioManager keeps AudioObject entries and
 * a pool of played copies. Several tests set PlayerData.Instance first, because played volume is
 * expected to be the clip's own volume multiplied by the Sound or Music setting. Objects whose
 * fields must be in place before their components wake are built inactive and activated last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SoundTests : World
{
    /// <summary>
    /// Builds a template with its source already wired; a loop template also gets the second source
    /// it hands playback over to.
    /// </summary>
    static T Prefab<T>() where T : AudioTemplate
    {
        var go = Prefab("template");
        var t = go.AddComponent<T>();
        t.audioSource = go.AddComponent<AudioSource>();
        if (t is AudioTemplate_Loop loop)
        {
            loop.audioSource2 = go.AddComponent<AudioSource>();
        }
        return t;
    }

    static AudioData Data(string clip, float seconds, float volume = 1)
    {
        return new AudioData { clip = Clip(clip, seconds), volume = volume };
    }

    /// <summary>
    /// One AudioList: a type, the template prefab its sounds play through, and their data.
    /// </summary>
    static AudioList Set(AudioType type, AudioTemplate prefab, params AudioData[] data)
    {
        return new AudioList { type = type, audioTemplatePrefab = prefab, audioList = data.ToList() };
    }

    static AudioManager2 Manager2(params AudioList[] sets)
    {
        var m = Make<AudioManager2>("audio");
        m.audioSet.AddRange(sets);
        return m;
    }

    // A sound of the older manager: its source on its own object, built inactive.
    static AudioObject Sound(string name, float seconds, float volume = 1, string clip = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var source = go.AddComponent<AudioSource>();
        source.clip = Clip(clip ?? name, seconds);
        source.volume = volume;
        return go.AddComponent<AudioObject>();
    }

    static AudioManager Manager1(params AudioObject[] sounds)
    {
        var go = new GameObject("sounds");
        // Unity defers Awake and OnEnable of components added to an inactive object until it is
        // activated, so anything the manager does on waking already sees the full sounds list.
        go.SetActive(false);
        var m = go.AddComponent<AudioManager>();
        m.sounds.AddRange(sounds);
        go.SetActive(true);
        return m;
    }

    /// <summary>
    /// A free-standing sound that plays itself on enable; activating it is expected to register it
    /// with the older manager and play a copy.
    /// </summary>
    static AudioObject Free(string name, string clip)
    {
        var s = Sound(name, 0.5f, 1, clip);
        s.playOnEnable = true;
        s.gameObject.SetActive(true);
        return s;
    }

    static PlayAudio3D Emitter(string id, bool special, bool playOnEnable = true)
    {
        var go = new GameObject("emitter");
        // Fields are set while inactive so playOnEnable fires on activation with id, type,
        // position and radius already in place; special switches on both the radius of 7 and the
        // linear rolloff.
        go.SetActive(false);
        go.transform.position = new Vector3(4, 0, 0);
        var e = go.AddComponent<PlayAudio3D>();
        e.playOnEnable = playOnEnable;
        e.id = id;
        e.type = AudioType.World;
        e.center = go.transform;
        e.useSpecialRadius = e.useSpecialRollof = special;
        e.radius = 7;
        e.rollofMode = AudioRolloffMode.Linear;
        go.SetActive(true);
        return e;
    }

    [Fact]
    public void SoundsAudioManager2()
    {
        PlayerData.Instance = new PlayerData { Sound = 0.5f, Music = 0.35f };
        var click = Data("click", 1);
        click.collapse = true;
        click.collapseTime = 0.5f;
        // Step plays at 0.8 × Sound 0.5 = 0.4, and the click at volume 1 gets 0.5, so UI sounds
        // are scaled by Sound too.
        var m = Manager2(Set(AudioType.World, Prefab<AudioTemplate>(), Data("step", 1, 0.8f)), Set(AudioType.UI, Prefab<AudioTemplate>(), click));
        Host.Frame(0.02f);
        var a = m.PlayAudioInWorld("step", AudioType.World, new Vector3(1, 2, 3));
        var b = m.PlayAudio("step");
        // Two clicks inside the 0.5 collapse window share one UI template.
        AudioManager2.PlayClick();
        AudioManager2.PlayClick();
        var ui = m.audioSet[1].pool;
        // The second step starts while the first still plays, so it gets a separate template.
        Assert.NotSame(a, b);
        Assert.True(a.audioSource.isPlaying && b.audioSource.isPlaying && ui[0].audioSource.isPlaying);
        Assert.Single(ui);
        Assert.Equal("step", a.audioSource.clip.name);
        Assert.Equal(new Vector3(1, 2, 3), a.transform.position);
        Assert.Equal(0.4f, a.audioSource.volume, 4);
        Assert.Equal(0.5f, ui[0].audioSource.volume, 4);
        // GetAudioData searches only the set of the given type.
        Assert.Same(click, m.GetAudioData("click", AudioType.UI));
        Assert.Null(m.GetAudioData("click", AudioType.World));
    }

    [Fact]
    public void FadesAndLoops()
    {
        var fading = Prefab<AudioTemplate>();
        fading.fadeTimeSec = 1;
        var m = Manager2(Set(AudioType.Sound, fading, Data("wind", 10)), Set(AudioType.World, Prefab<AudioTemplate_Loop>(), Data("rain", 10)));
        // With a fade time of 1, wind starts silent and reaches 0.5 after half a second.
        var wind = m.PlayAudio("wind", AudioType.Sound);
        var rain = (AudioTemplate_Loop)m.PlayAudio("rain", AudioType.World);
        var first = rain.audioSource;
        Assert.Equal(0f, wind.audioSource.volume);
        Run(0.5f);
        Assert.Equal(0.5f, wind.audioSource.volume, 1);
        // At 8.1 into a 10-second clip the loop has started its second source while the first
        // still plays and remains audioSource.
        Run(7.6f);
        Assert.Equal(1f, wind.audioSource.volume, 3);
        Assert.True(rain.audioSource2.isPlaying && first.isPlaying && rain.audioSource == first);
        // Fading out takes the same second: 0.5 after half of it, stopped by 1.2, with original
        // cleared.
        wind.Fade();
        Run(0.5f);
        Assert.Equal(0.5f, wind.audioSource.volume, 1);
        Run(0.7f);
        Assert.False(wind.IsPlaying);
        Assert.Null(wind.original);
        // By 9.3 the loop has swapped sources, so the old one is now audioSource2.
        Assert.Same(first, rain.audioSource2);
        // The old source fades out over the second half of the window.
        Assert.InRange(first.volume, 0.6f, 0.8f);
        // Once the old source has faded it is stopped and disabled.
        Run(1);
        Assert.False(first.isPlaying || first.enabled);
        Assert.True(rain.audioSource.isPlaying);
        // A paused loop still reports playing and paused while its source is silent; UnPause
        // resumes it and Stop ends it.
        rain.Pause();
        Assert.True(rain.IsPaused && rain.IsPlaying && !rain.audioSource.isPlaying);
        rain.UnPause();
        Assert.True(rain.audioSource.isPlaying);
        rain.Stop();
        Assert.False(rain.IsPlaying || rain.audioSource.isPlaying);
    }

    [Fact]
    public void BackgroundMusic()
    {
        PlayerData.Instance = new PlayerData { Music = 0.35f };
        // A music set starts on its own: by 0.1 a track plays at 1 × Music 0.35 without any call.
        var m = Manager2(Set(AudioType.Music, Prefab<AudioTemplate>(), Data("a", 2), Data("b", 2), Data("c", 2)));
        var pool = m.audioSet[0].pool;
        Run(0.1f);
        Assert.True(pool[0].audioSource.isPlaying);
        Assert.Equal(0.35f, pool[0].audioSource.volume, 4);
        string track = pool[0].audioSource.clip.name;
        // Each track lasts 2; at 3.1 the template is idle and by 5.2 a different track plays, so
        // tracks are separated by a gap.
        Run(3);
        Assert.False(pool[0].IsPlaying);
        Run(2.1f);
        Assert.True(pool[0].IsPlaying);
        Assert.NotEqual(track, pool[0].audioSource.clip.name);
    }

    [Fact]
    public void SoundsAudioManager()
    {
        PlayerData.Instance = new PlayerData { Sound = 0.5f, Music = 0.4f };
        var song1 = Sound("song1", 60);
        var song2 = Sound("song2", 60);
        song1.audioType = song2.audioType = AudioObject.AudioType.Music;
        var hit = Sound("hit", 1, 0.8f);
        hit.collapse = true;
        var m = Manager1(hit, song1, song2);
        // The last argument delays the play: nothing is pooled at once, and the immediate call at
        // 0.52 falls in the collapse window, leaving one copy at (1,2,3) with 0.8 × 0.5 = 0.4.
        AudioManager.PlayAudio("hit", new Vector3(1, 2, 3), 0.5f);
        Assert.Empty(m.audioPool);
        Run(0.52f);
        AudioManager.PlayAudio("hit");
        hit = Assert.Single(m.audioPool);
        Assert.True(hit.IsPlaying());
        Assert.Equal(0.4f, hit.GetActiveAudioSource().volume, 4);
        Assert.Equal(new Vector3(1, 2, 3), hit.transform.position);
        // Music fades in from 0 to Music 0.4 within 2.1; starting another song stops the first and
        // brings the new one to the same level.
        AudioManager.PlayMusic("song1");
        var first = m.audioPool[1];
        Assert.Equal(0f, first.GetActiveAudioSource().volume);
        Run(2.1f);
        Assert.Equal(0.4f, first.GetActiveAudioSource().volume, 4);
        AudioManager.PlayMusic("song2");
        Run(2.1f);
        Assert.False(first.IsPlaying());
        Assert.True(m.audioPool[2].IsPlaying());
        Assert.Equal(0.4f, m.audioPool[2].GetActiveAudioSource().volume, 4);
        // With zero delay hit plays again straight away.
        AudioManager.PlayAudio("hit", 0f);
        Assert.True(hit.IsPlaying());
    }

    [Fact]
    public void SoundComponents()
    {
        PlayerData.Instance = new PlayerData();
        var old = Manager1(Sound("hit", 1));
        var m = Manager2(Set(AudioType.UI, Prefab<AudioTemplate>(), Data("click", 1)), Set(AudioType.World, Prefab<AudioTemplate>(), Data("fire", 1)));
        // One component per path: PlayAudio through the old manager by soundID, PlayAudio2D
        // through the new one by id and type, and the emitter playing a world sound at its own
        // position with its radius and rolloff.
        var button = Make<PlayAudio>();
        button.soundID = "hit";
        button.Play();
        var flat = Make<PlayAudio2D>();
        flat.id = "click";
        flat.type = AudioType.UI;
        flat.PlayAudio();
        Emitter("fire", true);
        var fire = m.audioSet[1].pool[0];
        Assert.True(old.audioPool[0].IsPlaying() && m.audioSet[0].pool[0].audioSource.isPlaying && fire.audioSource.isPlaying);
        Assert.Equal(new Vector3(4, 0, 0), fire.transform.position);
        Assert.Equal(7f, fire.audioSource.maxDistance);
        Assert.Equal(AudioRolloffMode.Linear, fire.audioSource.rolloffMode);
    }

    [Fact]
    public void CollapseAcceptsLaterAndFreeTemplatesAreReused()
    {
        var knock = Data("knock", 1);
        knock.collapse = true;
        knock.collapseTime = 0.3f;
        var m = Manager2(Set(AudioType.World, Prefab<AudioTemplate>(), knock));
        // 0.4 is past the 0.3 collapse window, so a second play is accepted; a still plays its
        // 1-second clip, so b gets another template.
        var a = m.PlayAudio("knock", AudioType.World);
        Run(0.4f);
        var b = m.PlayAudio("knock", AudioType.World);
        Assert.NotNull(b);
        Assert.NotSame(a, b);
        // No UI set holds knock, so that call returns null.
        Assert.Null(m.PlayAudio("knock", AudioType.UI));
        // By 1.5 both have finished and a, the first free template, is reused even after its
        // object was deactivated; it plays again after a frame and the pool stays at two.
        Run(1.1f);
        Assert.Same(a, m.PlayAudio("knock", AudioType.World));
        a.gameObject.SetActive(false);
        Assert.Same(a, m.PlayAudio("knock", AudioType.World));
        Host.Frame(0.02f);
        Assert.True(a.audioSource.isPlaying);
        Assert.Equal(2, m.audioSet[0].pool.Count);
        // A paused template is free, and the next sound it carries plays.
        a.Pause();
        Run(0.4f);
        Assert.Same(a, m.PlayAudio("knock", AudioType.World));
        Assert.True(a.audioSource.isPlaying);
    }

    [Fact]
    public void CollapsedSoundFadesOnlyAtItsEnd()
    {
        // A 10-second storm with a 1-second collapse window and a 2-second fade.
        var storm = Data("storm", 10);
        storm.collapse = true;
        storm.collapseTime = 1;
        var prefab = Prefab<AudioTemplate>();
        prefab.fadeTimeSec = 2;
        var m = Manager2(Set(AudioType.World, prefab, storm));
        var t = m.PlayAudio("storm", AudioType.World);
        Run(0.5f);
        // The repeat at 0.5 is collapsed to null and does not restart the fade: at 6 the volume is
        // still 1, and at 9, halfway through the final 2 seconds, it is 0.5.
        Assert.Null(m.PlayAudio("storm", AudioType.World));
        Run(5.5f);
        Assert.Equal(1f, t.audioSource.volume, 3);
        Run(3);
        Assert.Equal(0.5f, t.audioSource.volume, 1);
    }

    [Fact]
    public void PausedLoopStaysBusyAndFadeStopsIt()
    {
        var prefab = Prefab<AudioTemplate_Loop>();
        prefab.fadeTimeSec = 1;
        var m = Manager2(Set(AudioType.World, prefab, Data("rain", 10)));
        var rain = (AudioTemplate_Loop)m.PlayAudio("rain", AudioType.World);
        // A paused loop keeps its template busy, so another play takes a different one.
        rain.Pause();
        Assert.NotSame(rain, m.PlayAudio("rain", AudioType.World));
        rain.UnPause();
        // The fade starts at 7.9; by 8.4 volume is 0.5 and the second source has not started, and
        // by 9.0 the loop has stopped.
        Run(7.9f);
        rain.Fade();
        Run(0.5f);
        Assert.Equal(0.5f, rain.audioSource.volume, 1);
        Assert.False(rain.audioSource2.isPlaying);
        Run(0.6f);
        Assert.False(rain.IsPlaying || rain.audioSource.isPlaying);
    }

    [Fact]
    public void MusicPlaysEveryTrackBeforeRepeating()
    {
        var m = Manager2(Set(AudioType.Music, Prefab<AudioTemplate>(), Data("a", 60), Data("b", 60), Data("c", 60)));
        var pool = m.audioSet[0].pool;
        var played = new List<string>();
        // Seven forced skips, with exactly one template playing after each.
        for (int i = 0; i < 7; i++)
        {
            m.NextMusicTrack(true);
            Assert.Single(pool, t => t.IsPlaying);
            played.Add(pool.Find(t => t.IsPlaying).audioSource.clip.name);
        }
        // Windows starting at 0, 2 and 4 overlap by one play, so they check that each round of
        // three has no repeat and that the plays around a round's edge differ too.
        for (int i = 0; i < 6; i += 2)
        {
            Assert.Equal(3, played.GetRange(i, 3).Distinct().Count());
        }
    }

    [Fact]
    public void VolumeSettingsWithAndWithoutPlayerData()
    {
        var m = Manager2(Set(AudioType.Sound, Prefab<AudioTemplate>(), Data("hit", 5, 0.8f)), Set(AudioType.Music, Prefab<AudioTemplate>(), Data("song", 50)));
        // Shortly after start the song plays at volume 0, while the hit plays at its own 0.8.
        Run(0.04f);
        var hit = m.PlayAudio("hit").audioSource;
        var song = m.audioSet[1].pool[0].audioSource;
        Assert.True(song.isPlaying);
        Assert.Equal(0f, song.volume);
        Assert.Equal(0.8f, hit.volume, 4);
        // Explicit values then set hit to 0.8 × 0.5 = 0.4 and the song to 0.2.
        m.UpdateVolumeSettings();
        m.UpdateVolumeSettings(0.5f, 0.2f);
        Assert.Equal(0.4f, hit.volume, 4);
        Assert.Equal(0.2f, song.volume, 4);
        // Once PlayerData is set, explicit values are expected to leave hit at 0.4; the
        // parameterless call reads Sound 0.25 and Music 1, giving 0.8 × 0.25 = 0.2 and 1.
        PlayerData.Instance = new PlayerData { Sound = 0.25f, Music = 1 };
        m.UpdateVolumeSettings(1, 1);
        Assert.Equal(0.4f, hit.volume, 4);
        m.UpdateVolumeSettings();
        Assert.Equal(0.2f, hit.volume, 4);
        Assert.Equal(1f, song.volume, 4);
    }

    [Fact]
    public void Sound3DRestoresPrefabDistanceAndRolloff()
    {
        var prefab = Prefab<AudioTemplate>();
        prefab.audioSource.maxDistance = 42;
        prefab.audioSource.rolloffMode = AudioRolloffMode.Custom;
        var m = Manager2(Set(AudioType.World, prefab, Data("fire", 1)));
        // The first emitter sets distance 7 and linear rolloff on the only template; after it
        // ends, a plain emitter on that same template must get the prefab's 42 and Custom back.
        Emitter("fire", true);
        Run(1.1f);
        // Played by hand, as from an event, with playOnEnable off.
        Emitter("fire", false, false).PlayAudio();
        var t = Assert.Single(m.audioSet[0].pool);
        Assert.True(t.audioSource.isPlaying);
        Assert.Equal(42f, t.audioSource.maxDistance);
        Assert.Equal(AudioRolloffMode.Custom, t.audioSource.rolloffMode);
    }

    [Fact]
    public void AudioManagerCollapseAndPool()
    {
        PlayerData.Instance = new PlayerData();
        var hit = Sound("hit", 1);
        hit.collapse = true;
        var m = Manager1(hit);
        // An unknown id plays nothing, so only hit is pooled.
        m.PlayAudioByID("hit");
        m.PlayAudioByID("nope");
        Assert.Single(m.audioPool);
        // At 0.6 the first hit still plays its 1-second clip, so a second copy is added.
        Run(0.6f);
        m.PlayAudioByID("hit");
        Assert.Equal(2, m.audioPool.Count);
        // By 1.7 both have ended; the next play reuses the first copy while the second stays
        // inactive.
        Run(1.1f);
        m.PlayAudioByID("hit");
        Assert.Equal(2, m.audioPool.Count);
        Assert.True(m.audioPool[0].IsPlaying());
        Assert.False(m.audioPool[1].gameObject.activeSelf);
    }

    [Fact]
    public void MusicVolumeControls()
    {
        PlayerData.Instance = new PlayerData { Music = 0.4f };
        var song = Sound("song", 60);
        song.audioType = AudioObject.AudioType.Music;
        var m = Manager1(song);
        AudioManager.PlayMusic("song", 2, 1);
        Run(1.1f);
        var music = m.audioPool[0].GetActiveAudioSource();
        // Replaying the current song adds no copy and keeps its level.
        AudioManager.PlayMusic("song");
        Assert.Single(m.audioPool);
        Assert.Equal(0.4f, music.volume, 4);
        // Dropping to half takes 0.4 to 0.2 within 1.1, and recovery returns it to 0.4.
        m.MusicVolumeToPercent(0.5f, 1);
        Run(1.1f);
        Assert.Equal(0.2f, music.volume, 4);
        m.MusicRecoverVolume();
        Run(2.1f);
        Assert.Equal(0.4f, music.volume, 4);
        PlayerData.Instance.Music = 0.1f;
        // UpdateVolume applies a changed setting at once.
        m.UpdateVolume(AudioObject.AudioType.Music);
        Assert.Equal(0.1f, music.volume, 4);
        // The song is stopped within 1.1 of StopMusic(1).
        AudioManager.StopMusic(1);
        Run(1.1f);
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void FreeSoundsRegisterOncePlayingTheirOwnClip()
    {
        PlayerData.Instance = new PlayerData();
        var m = Manager1(Sound("hit", 1));
        // Activating a free sound registers it under door plus its instance id and plays a pooled
        // copy carrying its own clip a; a second door gets its own id and a copy with clip b.
        var a = Free("door", "a");
        var clone = Assert.Single(m.audioPool);
        Assert.True(clone.IsPlaying());
        var b = Free("door", "b");
        Assert.Equal("hit", m.sounds[0].ID);
        Assert.Equal("door" + a.gameObject.GetInstanceID(), a.ID);
        Assert.Equal("a", clone.GetActiveAudioSource().clip.name);
        Assert.Equal("b", m.audioPool[1].GetActiveAudioSource().clip.name);
        // After the first copy ends, reactivating a plays through that same copy, and neither the
        // pool nor sounds grows.
        Run(0.6f);
        a.gameObject.SetActive(false);
        a.gameObject.SetActive(true);
        Assert.True(clone.IsPlaying());
        Assert.Equal(2, m.audioPool.Count);
        Assert.Equal(new[] { "hit", a.ID, b.ID }, m.sounds.Select(s => s.ID));
    }

    [Fact]
    public void RandomSourcePlaysTheOriginalsChoice()
    {
        PlayerData.Instance = new PlayerData { Sound = 0.5f };
        var rnd = Make<AudioObject>("rnd");
        rnd.randomize = true;
        var list = new List<AudioSource>();
        for (int i = 0; i < 3; i++)
        {
            var s = Make<AudioSource>();
            s.transform.SetParent(rnd.transform);
            s.clip = Clip("r" + i, 5);
            s.volume = 0.2f * (i + 1);
            list.Add(s);
        }
        // randomList is private, so it is set by reflection before the manager wakes.
        typeof(AudioObject).GetField("randomList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(rnd, list);
        var m = Manager1(rnd);
        // Each 5-second clip still plays when the next call comes, so every play takes a new pool
        // entry at index i, whose source sits under it and copies the original's chosen clip at
        // its volume × Sound 0.5.
        for (int i = 0; i < 6; i++)
        {
            m.PlayAudioByID("rnd");
            var chosen = rnd.GetActiveAudioSource();
            var played = m.audioPool[i].GetActiveAudioSource();
            Assert.True(played.isPlaying);
            Assert.Same(m.audioPool[i].transform, played.transform.parent);
            Assert.Same(chosen.clip, played.clip);
            Assert.Equal(chosen.volume * 0.5f, played.volume, 4);
        }
    }
}
