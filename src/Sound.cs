/*
 * A named clip for AudioManager's sounds, with a loop flag.
 */
using UnityEngine;

[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;
    public bool loop;
    public AudioSource source;
}
