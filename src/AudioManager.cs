/*
 * Creates one AudioSource per configured Sound at startup and routes each through a shared mixer
 * group. Those sources are then played or faded out by name. A single effects volume scales every
 * Play call; it comes from the saved "sfxVolume" preference, which is 0.7 on first run.
 * UpdateVolume changes only later Play calls, not sources already sounding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public AudioMixerGroup mixerGroup;
    public Sound[] sounds;
    private string currentBGM;
    private float cVolume;
    void Awake()
    {
        foreach(Sound s in sounds)
        {
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clip;
            s.source.loop = s.loop;
            s.source.outputAudioMixerGroup = mixerGroup;
        }
        if(!PlayerPrefs.HasKey("sfxVolume")) {
            PlayerPrefs.SetFloat("sfxVolume", 0.7f);
        }
        cVolume = PlayerPrefs.GetFloat("sfxVolume");
    }

    public void UpdateVolume(float volume) {
        cVolume = volume;
    }

    public void Play(string sound, float adjustVolume = 1f)
    {
        Sound s = System.Array.Find(sounds, item => item.name == sound);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + sound + " not found!");
            return;
        }
        // Final volume is the global level times the per-call factor, e.g. 0.7 * 0.7 = 0.49 for
        // the ticking clock.
        s.source.volume = (cVolume * adjustVolume);
        s.source.Play();
    }

    public void StopPlayingSound(string _sound, float fadeStep = 0.07f)
    {
        StartCoroutine(FadeVolume(_sound, fadeStep));
    }

    private IEnumerator FadeVolume(string _sound, float fadeStep){
        Sound s = System.Array.Find(sounds, item => item.name == _sound);
        if(s != null){
            // Volume drops by fadeStep every 0.1 s, so the default 0.07 needs about ten steps,
            // roughly one second, from 0.7 before the source is stopped.
            while(s.source.volume > 0){
                s.source.volume -= fadeStep;
                yield return new WaitForSeconds(0.1f);
            }
            s.source.Stop();
        }
    }
}
