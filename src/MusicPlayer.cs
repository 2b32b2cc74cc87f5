using UnityEngine;

/// <summary>
/// Plays one music track at a time, as an AudioLoop, and keeps what was stopped so it can be
/// continued. Loudness is an extra volume factor that can be eased over time.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
    private const string LOUDNESS_MODIFIER = "loudness";

    private static MusicPlayer instance;

    private AudioLoop music;
    private string musicName;
    private string stoppedMusicName;
    private float stoppedMusicTime;

    private float loudness = 1f;
    private float loudnessFrom = 1f;
    private float loudnessTo = 1f;
    private float loudnessDuration;
    private float loudnessTime;

    public static MusicPlayer Instance
    {
        get
        {
            if (instance == null)
            {
                var hostObject = new GameObject("MusicPlayer");
                Object.DontDestroyOnLoad(hostObject);
                instance = hostObject.AddComponent<MusicPlayer>();
            }

            return instance;
        }
    }


    /// <summary>
    /// Plays the named track. The track already playing goes on undisturbed; another one fades
    /// out. Without a clip of that name nothing plays and null is returned.
    /// </summary>
    public AudioLoop Play(string name)
    {
        if (music != null && !music.IsFadingOut && musicName == name)
        {
            return music;
        }

        Stop(true);
        stoppedMusicName = null;

        AudioClip clip = Audio.GetMusicClip(name);
        if (clip == null)
        {
            return null;
        }

        var musicObject = new GameObject("Music: " + name);
        musicObject.transform.SetParent(transform, false);
        var source = musicObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;

        music = musicObject.AddComponent<AudioLoop>();
        music.Initialize(source, true);
        music.SetVolumeModifier(LOUDNESS_MODIFIER, loudness);
        musicName = name;

        return music;
    }

    /// <summary>
    /// Stops the track, fading it out or at once, and remembers it and its time for Continue.
    /// </summary>
    public void Stop(bool fade)
    {
        if (music == null || music.IsFadingOut)
        {
            return;
        }

        stoppedMusicName = musicName;
        stoppedMusicTime = music.GetTime();

        if (fade)
        {
            music.FadeOut(Audio.MUSIC_FADE_DURATION);
        }
        else
        {
            music.Stop();
        }

        music = null;
        musicName = null;
    }

    /// <summary>
    /// Plays the last stopped track again from where it stopped; does nothing while a track plays.
    /// </summary>
    public void Continue()
    {
        if (music != null || stoppedMusicName == null)
        {
            return;
        }

        string name = stoppedMusicName;
        float time = stoppedMusicTime;

        AudioLoop continued = Play(name);
        if (continued != null)
        {
            continued.SetTime(time);
        }
    }

    /// <summary>
    /// Eases the music's loudness factor to the given value over duration seconds of real time
    /// (at once for 0).
    /// </summary>
    public void SetLoudness(float loudness, float duration)
    {
        loudnessFrom = this.loudness;
        loudnessTo = loudness;
        loudnessDuration = duration;
        loudnessTime = 0f;

        if (duration <= 0f)
        {
            ApplyLoudness(loudness);
        }
    }

    private void Update()
    {
        if (loudness == loudnessTo || loudnessDuration <= 0f)
        {
            return;
        }

        loudnessTime += Time.unscaledDeltaTime;
        ApplyLoudness(Mathf.Lerp(loudnessFrom, loudnessTo, loudnessTime / loudnessDuration));
    }

    private void ApplyLoudness(float value)
    {
        loudness = value;

        if (music != null)
        {
            music.SetVolumeModifier(LOUDNESS_MODIFIER, loudness);
        }
    }
}
