using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sound effects, named loops and music. Sound effects and loops follow the player's sound
/// effects setting and music the music setting (Persistence.SFXEnabled and MusicEnabled): a
/// sound effect is not played while its setting is off, and a loop or music track keeps running
/// silently so it is heard again as soon as the setting is switched back on.
/// </summary>
public static class Audio
{
    /// <summary>
    /// Seconds a music track takes to fade out when stopped with a fade.
    /// </summary>
    public const float MUSIC_FADE_DURATION = 1f;

    /// <summary>
    /// Seconds a loop takes to fade out when stopped with a fade.
    /// </summary>
    public const float LOOP_FADE_DURATION = 0.5f;

    /// <summary>
    /// The Resources folder holding the audio; PreloadAudio folders are below it.
    /// </summary>
    public const string AUDIO_FOLDER = "Audio/";

    /// <summary>
    /// The Resources folder music tracks are loaded from by name when not preloaded.
    /// </summary>
    public const string MUSIC_FOLDER = AUDIO_FOLDER + "Music/";

    /// <summary>
    /// Sounds picked by name among the preloaded clips: a group plays the clip named like it in
    /// lower case, or one of its numbered variants ("level_pack_select_2") at random.
    /// </summary>
    public enum Groups
    {
        Level_Pack_Select
    }

    private static readonly Dictionary<string, AudioLoop> loops = new Dictionary<string, AudioLoop>();
    private static readonly List<AudioClip> preloadedClips = new List<AudioClip>();
    private static GameObject host;

    /// <summary>
    /// Plays a copy of the source's settings (clip, volume, pitch, looping) at its position, so
    /// prefab sources and sources on objects that go away both play to the end. Returns the
    /// playing copy, which a non-looping sound destroys when it ends, or null when nothing plays
    /// (no source, or sound effects switched off).
    /// </summary>
    public static AudioSource PlaySound(this AudioSource source)
    {
        if (source == null || !Persistence.SFXEnabled)
        {
            return null;
        }

        AudioSource copy = CreateSource("Sound: " + source.name, source);
        copy.transform.position = source.transform.position;
        copy.Play();

        if (!copy.loop)
        {
            float length = copy.clip != null ? copy.clip.length / Mathf.Max(Mathf.Abs(copy.pitch), 0.01f) : 0f;
            Object.Destroy(copy.gameObject, length);
        }

        return copy;
    }

    /// <summary>
    /// Plays one of the group's preloaded clips as a sound effect (see Groups).
    /// </summary>
    public static AudioSource PlaySound(Groups group)
    {
        string key = group.ToString().ToLowerInvariant();
        List<AudioClip> candidates = preloadedClips.FindAll(x => x != null && (x.name.ToLowerInvariant() == key || x.name.ToLowerInvariant().StartsWith(key + "_")));
        if (candidates.Count == 0 || !Persistence.SFXEnabled)
        {
            return null;
        }

        AudioClip clip = candidates[Random.Range(0, candidates.Count)];
        AudioSource source = GetHost().AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;
        source.Play();
        Object.Destroy(source, clip.length);

        return source;
    }

    /// <summary>
    /// Starts the loop under key from a copy of source, or returns the one already running under
    /// that key (a loop still fading out is replaced by a fresh one). Null only without a source.
    /// </summary>
    public static AudioLoop PlayLoop(AudioSource source, string key)
    {
        AudioLoop loop;
        if (loops.TryGetValue(key, out loop) && loop != null)
        {
            if (!loop.IsFadingOut)
            {
                return loop;
            }

            loop.Stop();
        }
        loops.Remove(key);

        if (source == null)
        {
            return null;
        }

        AudioSource copy = CreateSource("Loop: " + key, source);
        loop = copy.gameObject.AddComponent<AudioLoop>();
        loop.Initialize(copy, false);
        loops[key] = loop;

        return loop;
    }

    /// <summary>
    /// Stops the loop under key, fading it out or at once; nothing happens when none runs.
    /// </summary>
    public static void StopLoop(string key, bool fade)
    {
        AudioLoop loop;
        if (!loops.TryGetValue(key, out loop))
        {
            return;
        }

        loops.Remove(key);

        if (loop == null)
        {
            return;
        }

        if (fade)
        {
            loop.FadeOut(LOOP_FADE_DURATION);
        }
        else
        {
            loop.Stop();
        }
    }

    /// <summary>
    /// Plays the named music track (see MusicPlayer.Play).
    /// </summary>
    public static AudioLoop PlayMusic(string name)
    {
        return MusicPlayer.Instance.Play(name);
    }

    public static void StopMusic(bool fade = true)
    {
        MusicPlayer.Instance.Stop(fade);
    }

    /// <summary>
    /// Plays the last stopped music track again from where it stopped, e.g. after an ad.
    /// </summary>
    public static void ContinueMusic()
    {
        MusicPlayer.Instance.Continue();
    }

    /// <summary>
    /// Loads every clip in the folder (below AUDIO_FOLDER) ahead of use, so the first play does
    /// not wait for loading; they serve Groups and music by name. With keepLoaded the clips are
    /// held so unloading unused assets leaves them in memory.
    /// </summary>
    public static void PreloadAudio(string folder, bool keepLoaded)
    {
        AudioClip[] clips = Resources.LoadAll<AudioClip>(AUDIO_FOLDER + folder);
        if (!keepLoaded)
        {
            return;
        }

        foreach (AudioClip clip in clips)
        {
            if (!preloadedClips.Contains(clip))
            {
                preloadedClips.Add(clip);
            }
        }
    }

    /// <summary>
    /// The preloaded clip of that name, or the one in MUSIC_FOLDER.
    /// </summary>
    public static AudioClip GetMusicClip(string name)
    {
        AudioClip clip = preloadedClips.Find(x => x != null && x.name == name);
        if (clip == null)
        {
            clip = Resources.Load<AudioClip>(MUSIC_FOLDER + name);
        }

        return clip;
    }

    private static AudioSource CreateSource(string name, AudioSource settings)
    {
        var sourceObject = new GameObject(name);
        sourceObject.transform.SetParent(GetHost().transform, false);

        AudioSource source = sourceObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = settings.clip;
        source.volume = settings.volume;
        source.pitch = settings.pitch;
        source.loop = settings.loop;

        return source;
    }

    private static GameObject GetHost()
    {
        if (host == null)
        {
            host = new GameObject("Audio");
            Object.DontDestroyOnLoad(host);
        }

        return host;
    }

}
