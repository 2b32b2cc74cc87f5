/*
 * Sets only the minimum start colour of the particles, leaving the maximum as configured. The
 * colour struct is copied, changed and assigned back.
 */
using UnityEngine;

public class SparkEffect : PooledEffect
{
    [Header("References")]

    [SerializeField]
    private ParticleSystem myParticleSystem;

    public void Initialize(Color color)
    {
        var mainModule = myParticleSystem.main;

        var startColor = mainModule.startColor;
        startColor.colorMin = color;
        mainModule.startColor = startColor;
    }
}
