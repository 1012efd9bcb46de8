/*
 * Plays named sound effects and music through one persistent AudioPlayer, loading clips from
 * Resources/Audio on first use and caching them as AudioItem entries. Plain effects go through the
 * component's own AudioSource. Positional effects spawn a temporary 3D AudioSource that is
 * throttled per item and destroyed when a non-looping clip ends. Music replaces a single looping
 * source. GlobalAudioPlayer forwards static calls to whichever instance has been assigned to it,
 * and does nothing until one is.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

[System.Serializable]
public class AudioItem
{
    public string name;
    /// <summary>
    /// Time.time of the last positional play; GetAudio starts new items at negative infinity so
    /// their first play always passes the gap check.
    /// </summary>
    [HideInInspector] public float lastTimePlayed;
    /// <summary>
    /// Minimum seconds between positional plays, compared against Time.time minus lastTimePlayed.
    /// </summary>
    public float MinTimeBetweenCall = 0;
    public AudioClip clip;
    public float volume = 1;
    public bool loop;
}

[RequireComponent(typeof(AudioSource))]
public class AudioPlayer : MonoBehaviour
{
    public AudioItem DefaultAudio;

    private AudioSource source;
    private List<AudioItem> clips;

    public AudioSource MusicAudio;
    public float musicVolume = 1;
    public float sfxVolume = 1;

    void Awake()
    {
        // Keeps the player and its cached clips alive across scene loads.
        DontDestroyOnLoad(gameObject);
        source = GetComponent<AudioSource>();
        clips = new List<AudioItem>();
        // Volumes come from saved slider values and default to 1 when nothing was stored.
        musicVolume = PlayerPrefs.GetFloat("musicVolumeSliderValue", 1);
        sfxVolume = PlayerPrefs.GetFloat("sfxVolumeSliderValue", 1);
    }

    public void playSFX(string name)
    {
        AudioItem item = GetAudio(name);

        source.PlayOneShot(item.clip);
        source.volume = item.volume * sfxVolume;
        source.loop = item.loop;
    }

    /// <summary>
    /// Looks up the cache by name, then Resources/Audio/{name}. Loaded clips get a minimum gap
    /// equal to their length, counted from their last positional play; a new clip has none yet.
    /// </summary>
    AudioItem GetAudio(string name)
    {
        // Linear search of the cache; the first item with an equal name wins.
        foreach (AudioItem i in clips)
        {
            if (i.name == name)
                return i;
        }

        AudioClip go = Resources.Load<AudioClip>("Audio/" + name);

        if (go != null)
        {
            AudioItem newClip = new AudioItem();
            newClip.name = name;
            newClip.loop = false;
            newClip.clip = go;
            newClip.lastTimePlayed = float.NegativeInfinity;
            newClip.MinTimeBetweenCall = go.length;
            clips.Add(newClip);

            return newClip;
        }
        else
        {
            Debug.Log("no sfx found with name: " + name);
            // DefaultAudio is returned for every unknown name and is not cached, so the lookup and
            // log repeat on each call, and its lastTimePlayed is shared by all those names.
            return DefaultAudio;
        }
    }

    public void playSFXAtPosition(string name, Vector3 worldPosition,Transform parent)
    {
        AudioItem audioItem = GetAudio(name);
        // Example: a 2 s clip played at Time.time 10 is skipped at 11.5 (gap 1.5 < 2) and plays
        // again at 12.
        if (Time.time - audioItem.lastTimePlayed < audioItem.MinTimeBetweenCall)
            return;
        audioItem.lastTimePlayed = Time.time;
        GameObject temp = new GameObject();
        temp.transform.parent = parent;
        temp.name = name;
        temp.transform.position = worldPosition;
        AudioSource tempSource = temp.AddComponent<AudioSource>();
        tempSource.clip = audioItem.clip;
        // spatialBlend 1 makes the source fully 3D, and its output goes to the same mixer group as
        // this component's source.
        tempSource.spatialBlend = 1;
        tempSource.minDistance = 4;
        tempSource.volume = audioItem.volume * sfxVolume;
        tempSource.outputAudioMixerGroup = source.outputAudioMixerGroup;
        tempSource.loop = audioItem.loop;
        tempSource.Play();

        // Looping sources are left playing; non-looping ones are destroyed once the clip's length
        // has elapsed.
        if (!audioItem.loop && tempSource.clip != null)
            Destroy(temp, tempSource.clip.length);
    }

    public void playSFXAtPosition(string name, Vector3 worldPosition)
    {
        // Without a parent, the temporary object goes under this object's root transform.
        playSFXAtPosition(name, worldPosition,this.transform.root);
    }

    public void playMusic(string name)
    {
        // Only one music source exists at a time: the previous one's GameObject is destroyed
        // before a new one is made.
        if(MusicAudio)
            Destroy(MusicAudio.gameObject);

        GameObject go = new GameObject();
        go.name = "Music";
        MusicAudio = go.AddComponent<AudioSource>();
        AudioItem audioItem = GetAudio(name);
        MusicAudio.clip = audioItem.clip;
        // Music always loops, whatever the item's loop flag says.
        MusicAudio.loop = true;
        MusicAudio.volume = audioItem.volume * musicVolume;
        MusicAudio.Play();
    }
}

public static class GlobalAudioPlayer
{
    public static AudioPlayer audioPlayer;

    public static void PlaySFX(string sfxName)
    {
        // Sound effects with an empty name are ignored; PlayMusic checks only that an instance
        // exists.
        if (audioPlayer != null && sfxName != string.Empty)
        {
            audioPlayer.playSFX(sfxName);
        }
    }

    public static void PlaySFXAtPosition(string sfxName, Vector3 position)
    {
        if (audioPlayer != null && sfxName != string.Empty)
        {
            audioPlayer.playSFXAtPosition(sfxName, position);
        }
    }

    public static  void PlaySFXAtPosition(string sfxName, Vector3 position,Transform parent)
    {
        if (audioPlayer != null && sfxName != string.Empty)
        {
            audioPlayer.playSFXAtPosition(sfxName, position, parent);
        }
    }

    public static void PlayMusic(string musicName)
    {
        if (audioPlayer != null)
        {
            audioPlayer.playMusic(musicName);
        }
    }
}

public static class ConvertTools
{
    /// <summary>
    /// 把List转化为json格式字符串
    /// </summary>
    public static string ListToJson<T>(List<T> ls) where T : new()
    {
        // Joins each element's ToString with commas and wraps the result in brackets: 3,5,7 gives
        // "[3,5,7]" and an empty list gives "[]"; elements are not quoted.
        string str = string.Empty;
        for (int i = 0; i < ls.Count; i++)
        {
            str += ls[i].ToString() + ",";
        }
        if (str.Length > 0)
        {
            str = str.Substring(0, str.Length - 1);
        }
        str = "[" + str + "]";
        return str;
    }
}
