/*
 * Keeps a queue of fire particle systems that StartFire plays one at a time in list order, and
 * switches between a landscape camera and a close-up camera. Reset, which Awake also calls, stops
 * and clears every fire, refills the queue and restores the landscape camera.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Backdrop for the cinematic part of the cinematics. Mainly is a group of fires that can be enabled.
/// </summary>
public class CinematicLandscape : MonoBehaviour
{
    [SerializeField] private Camera landscapeCamera;
    [SerializeField] private Camera closeupCamera;
    [SerializeField] private List<ParticleSystem> fires;

    /// <summary>
    /// Fires not started yet since the last Reset.
    /// </summary>
    private readonly List<ParticleSystem> deactiveFires = new List<ParticleSystem>();

    public void StartFire()
    {
        // Calls beyond the number of fires only log a warning.
        if (deactiveFires.Count == 0)
        {
            Debug.LogWarning("Cinematic animation wants to start more fires than available in the cinematic landscape.", this);
            return;
        }

        deactiveFires[0].Play();
        deactiveFires.RemoveAt(0);
    }

    public void StartCloseup()
    {
        landscapeCamera.gameObject.SetActive(false);
        closeupCamera.gameObject.SetActive(true);
    }
    
    public void Reset()
    {
        fires.ForEach(x => x.Stop());
        fires.ForEach(x => x.Clear());
        
        // Cleared first so repeated resets don't duplicate entries.
        deactiveFires.Clear();
        deactiveFires.AddRange(fires);
        
        landscapeCamera.gameObject.SetActive(true);
        closeupCamera.gameObject.SetActive(false);
    }

    private void Awake()
    {
        Reset();
    }
}
