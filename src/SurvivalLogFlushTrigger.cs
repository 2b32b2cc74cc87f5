/*
 * Adds the inherited log name to the run data whenever the fire from the assigned FireSpawner is
 * flushed.
 */
using UnityEngine;

public class SurvivalLogFlushTrigger : SurvivalLogTrigger
{
    [SerializeField]
    private FireSpawner targetFireSpawner;

    protected override void Initialize()
    {
        targetFireSpawner.SpawnedFire.OnFlushed += OnPriteTixed;
    }

    private void OnDestroy()
    {
        // The bool cast is Unity's object check, so a destroyed fire is skipped.
        if (targetFireSpawner != null && (bool)targetFireSpawner.SpawnedFire)
        {
            targetFireSpawner.SpawnedFire.OnFlushed -= OnPriteTixed;
        }
    }

    private void OnPriteTixed(Fire fire, bool isAcrobatic)
    {
        Trigger();
    }
}
