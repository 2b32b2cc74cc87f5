/*
 * Gives a landing strip part its landing data and icon feedback. The landing altitude and stall X
 * are read from a locator transform. Initialize stores the SurvivalStage the strip leads into. The
 * icon plays its inactive clip on each enable, and Activate plays the activation clip along with a
 * sound.
 */
using UnityEngine;

public class LandingStrip : MonoBehaviour
{
    [SerializeField]
    [Header("Resources")]
    private AnimationClip iconInactiveClip;

    [SerializeField]
    private AnimationClip iconActivationClip;

    [SerializeField]
    [AssetDropdown("Audio/SFX/UI/Survival", typeof(AudioSource), true)]
    private AudioSource activationSound;

    [SerializeField]
    [Header("References")]
    private Transform landingStallLocator;

    [SerializeField]
    private Animation iconAnimation;

    public float LandingAltitude
    {
        // Read live from the locator's world position, so the value follows the strip when its
        // part is moved along the level.
        get { return landingStallLocator.position.y; }
    }

    public float LandingStallPositionX
    {
        get { return landingStallLocator.position.x; }
    }

    public SurvivalStage Stage { get; private set; }

    public void Initialize(SurvivalStage stage)
    {
        Stage = stage;
    }

    private void OnEnable()
    {
        AnimationHelper.Play(iconAnimation, iconInactiveClip);
    }

    /// <summary>
    /// <para>Makes the landing strip to be appear with activation effects.</para>
    /// </summary>
    public void Activate()
    {
        AnimationHelper.Play(iconAnimation, iconActivationClip);

        Audio.PlaySound(activationSound);
    }
}
