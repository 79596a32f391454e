/*
 * Holds clip and volume pairs and returns one of them at random with equal weight, or null when
 * the list is empty; AudioTemplate.Setup plays that pick instead of the data's own clip.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioRandomClips : MonoBehaviour
{
    /// <summary>
    /// if count == 0 => return null
    /// </summary>
    /// <returns></returns>
    public Audio_Setting GetRandom()
    {
        if(clips.Count == 0) return null;

        return clips[Random.Range(0, clips.Count)];
    }
    public List<Audio_Setting> clips = new List<Audio_Setting>();
}
[System.Serializable]
public class Audio_Setting
{
    public AudioClip clip;
    /// <summary>
    /// The inspector keeps this between 0 and 1, and Setup multiplies it by the settings
    /// multiplier.
    /// </summary>
    [Range(0f, 1f)]
    public float volume = 1;
}
