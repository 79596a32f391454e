/*
 * Forwards its configured sound ID to the static AudioManager.PlayAudio whenever Play is called.
 */
using UnityEngine;

public class PlayAudio : MonoBehaviour
{
    public string soundID = "click";

    public void Play()
    {
        AudioManager.PlayAudio(soundID);
    }
}
