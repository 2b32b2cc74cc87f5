/*
 * Adds the inherited log name to the run data whenever the fire from the assigned FireSpawner
 * reports that it survived.
 */
using UnityEngine;

public class SurvivalLogFireSurviveTrigger : SurvivalLogTrigger
{
    [SerializeField]
    private FireSpawner targetFireSpawner;

    protected override void Initialize()
    {
        targetFireSpawner.SpawnedFire.OnSurvived += OnFireSurvived;
    }

    private void OnDestroy()
    {
        // The bool cast is Unity's object check, so a destroyed fire is skipped.
        if (targetFireSpawner != null && (bool)targetFireSpawner.SpawnedFire)
        {
            targetFireSpawner.SpawnedFire.OnSurvived -= OnFireSurvived;
        }
    }

    private void OnFireSurvived(Fire fire)
    {
        Trigger();
    }
}
