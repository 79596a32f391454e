/*
 * Asks AudioManager2.main to play the sound with the configured ID and type, without a world
 * position.
 */
using UnityEngine;

public class PlayAudio2D : MonoBehaviour
{
    public string id;
    public AudioType type;

    public void PlayAudio()
    {
        AudioManager2.main.PlayAudio(id, type);
    }
}
