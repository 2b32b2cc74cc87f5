using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A looping sound started by Audio.PlayLoop or Audio.PlayMusic: it lives on its own copy of the
/// source and is gone once stopped or faded out. Its volume is the source's own volume times every
/// volume modifier and the fade; it is silent while muted or while the player has switched its
/// kind of audio (music or sound effects) off in the settings.
/// </summary>
public class AudioLoop : MonoBehaviour
{
    private readonly Dictionary<string, float> volumeModifiers = new Dictionary<string, float>();
    private float baseVolume;
    private bool isMusic;
    private bool isMuted;
    private float fadeDuration;
    private float fadeTime;

    public AudioSource Source { get; private set; }

    /// <summary>
    /// True while a fade-out runs.
    /// </summary>
    public bool IsFadingOut
    {
        get { return fadeDuration > 0f; }
    }

    /// <summary>
    /// Takes over source (a copy made for this loop), and starts it looping.
    /// </summary>
    public void Initialize(AudioSource source, bool isMusic)
    {
        Source = source;
        this.isMusic = isMusic;
        baseVolume = source.volume;
        source.loop = true;
        UpdateVolume();
        source.Play();
    }

    public void SetMute(bool mute)
    {
        isMuted = mute;
        UpdateVolume();
    }

    public void SetPitch(float pitch)
    {
        Source.pitch = pitch;
    }

    /// <summary>
    /// Sets one named factor of the volume; factors with other keys stay as they are.
    /// </summary>
    public void SetVolumeModifier(string key, float modifier)
    {
        volumeModifiers[key] = modifier;
        UpdateVolume();
    }

    /// <summary>
    /// Stops at once.
    /// </summary>
    public void Stop()
    {
        if (Source != null)
        {
            Source.Stop();
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Lowers the volume to nothing over duration seconds of real time, then stops.
    /// </summary>
    public void FadeOut(float duration)
    {
        if (duration <= 0f)
        {
            Stop();
            return;
        }

        fadeDuration = duration;
        fadeTime = 0f;
    }

    public float GetTime()
    {
        return Source.time;
    }

    public void SetTime(float time)
    {
        Source.time = time;
    }

    private void OnEnable()
    {
        Persistence.OnAudioSettingChanged += UpdateVolume;
    }

    private void OnDisable()
    {
        Persistence.OnAudioSettingChanged -= UpdateVolume;
    }

    private void Update()
    {
        if (IsFadingOut)
        {
            fadeTime += Time.unscaledDeltaTime;
            if (fadeTime >= fadeDuration)
            {
                Stop();
                return;
            }

            UpdateVolume();
        }
    }

    private void UpdateVolume()
    {
        if (Source == null)
        {
            return;
        }

        bool isEnabled = isMusic ? Persistence.MusicEnabled : Persistence.SFXEnabled;
        Source.mute = isMuted || !isEnabled;

        float volume = baseVolume;
        foreach (float modifier in volumeModifiers.Values)
        {
            volume *= modifier;
        }

        if (IsFadingOut)
        {
            volume *= 1f - Mathf.Clamp01(fadeTime / fadeDuration);
        }

        Source.volume = volume;
    }
}
