/*
 * Loads every clip under Resources/Music into a name-keyed table and plays one by name on a shared
 * AudioSource, doing nothing while muted.
 */
using System.Collections.Generic;
using UnityEngine;

//music manager
public class MusicManager : MonoBehaviour
{
    public static MusicManager instance;
    public AudioSource _audio;
    public Dictionary<string, AudioClip> dict = new Dictionary<string, AudioClip>();
    private void Awake()
    {
        instance = this;
        //load all music
        foreach (AudioClip clip in Resources.LoadAll("Music", typeof(AudioClip)))
        {
            // Keys are clip names, so two clips with the same name make Add throw.
            dict.Add(clip.name, clip);
        }
        _audio = GetComponent<AudioSource>();
    }
    //play music
    public void PlayOneShot(string name)
    {
        if (_audio.mute)
        {
            return;
        }
        // An unknown name throws, since the dictionary indexer finds no key.
        _audio.PlayOneShot(dict[name]);
    }
}
