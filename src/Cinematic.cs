/*
 * Runs the intro sequence as one coroutine: a camera zoom clip, then a Spine cutscene lined up
 * with the music's playback time over the landscape backdrop, then a jump-in-plane clip on the
 * game camera, after which the plane is turned on and onDone is called. Awake prepares the state:
 * it caches the main camera, hides the pilot, turns the plane off, moves to the CinematicLocator
 * and spawns the landscape. AbortCinematic stops the coroutine and restores the cameras. With
 * skipToGame set, it also hands the plane to the player. Animation and Spine events call the
 * handler methods below to trigger side effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class Cinematic : MonoBehaviour
{
    [Header("Resources")]
    [SerializeField] private CinematicLandscape landscapePrefab;
    
    [Header("References")]
    [SerializeField] private GameObject cinematicCamera;
    /// <summary>
    /// Plays both clips; their animation events call the Animation_ methods below.
    /// </summary>
    [SerializeField] private Animation cinematicAnimation;
    [SerializeField] private SkeletonAnimation cinematicSkeleton;
    [SerializeField] private SkeletonAnimation dogRunSkeleton;
    /// <summary>
    /// Faded to transparent when the Spine cutscene starts.
    /// </summary>
    [SerializeField] private Image overlayImage;

    [Header("Debug")]
    [SerializeField] private LevelChunk hangarLevelChunk;
    
    [Header("Animation Clips")]
    [SerializeField] private AnimationClip zoomInClip;
    [SerializeField] private AnimationClip jumpInPlaneClip;

    /// <summary>
    /// Passed to ShakeEffect.Shake, where it acts as the shake's duration and strength.
    /// </summary>
    [Header("Values")] [SerializeField] private float cameraShakeOnDoorOpen = 0.2f;
    [SerializeField] private float spineAnimationFadeInDuration = 0.5f;

    private GameObject gameCamera;
    private CinematicLandscape landscape;
    private Transform initialWorldCameraParent;
    private PlaneController planeController;

    /// <summary>
    /// Music time at which the Spine cutscene should start; any lead or lag of the music at that
    /// point is corrected in PlayCinematicOverTime.
    /// </summary>
    private const float zoomInDuration = 14.453f;
    
    public void StartCinematic(Action onDone)
    {
        StartCoroutine(PlayCinematicOverTime(onDone));
    }

    /// <summary>
    /// With skipToGame false, the pilot stays hidden and the plane stays off as Awake left them.
    /// </summary>
    public void AbortCinematic(bool skipToGame = true)
    {
        gameCamera.SetActive(true);
        StopAllCoroutines();
        cinematicSkeleton.gameObject.SetActive(false);
        cinematicCamera.SetActive(false);
        landscape.gameObject.SetActive(false);

        if (!skipToGame)
        {
            return;
        }
        
        planeController.Plane.SetPilotVisible(true);
        planeController.Plane.TurnOn();
    }

    private void Awake()
    {
        // Cached here because Camera.main only finds an active camera, and the cinematic
        // deactivates this one.
        gameCamera = Camera.main.gameObject;
        planeController = FindObjectOfType<PlaneController>();
        // The plane stays off with the pilot hidden until the cinematic ends or is aborted with
        // skipToGame.
        planeController.Plane.SetPilotVisible(false, true);
        planeController.Plane.TurnOff();
        
        // Requires a CinematicLocator instance to exist when this object awakes.
        transform.position = CinematicLocator.Instance.transform.position;

        landscape = Instantiate(landscapePrefab, transform);
        landscape.transform.position = Vector3.up * 200;
    }

    [ContextMenu("Reposition to Hangar")]
    private void Reposition()
    {
        CinematicLocator cinematicLocator = FindObjectOfType<CinematicLocator>();

        if (cinematicLocator == null)
        {
            // Spawns the hangar chunk only to obtain its locator, then searches again.
            LevelChunk levelChunk = Instantiate(hangarLevelChunk);
            levelChunk.transform.Reset();
            cinematicLocator = FindObjectOfType<CinematicLocator>();
        }

        transform.position = cinematicLocator.transform.position;
    }

    private IEnumerator PlayCinematicOverTime(Action onDone)
    {
        gameCamera.SetActive(false);
        cinematicSkeleton.gameObject.SetActive(false);
        
        AudioLoop music = Audio.PlayMusic("cinematic_music");
        // Restarted from zero so the music time can serve as the clock for the Spine part.
        music.SetTime(0);

        cinematicCamera.SetActive(true);
        cinematicAnimation.Play(zoomInClip);

        while (cinematicAnimation.isPlaying)
        {
            yield return null;
        }
        
        cinematicCamera.SetActive(false);
        landscape.gameObject.SetActive(true);
        landscape.Reset();

        // Example: if the zoom ends with the music at 14.0 s, the offset is -0.453, so it waits
        // 0.453 s and measures again (about 0); at 15.0 s the offset is 1.0 and the cutscene is
        // advanced 1 s.
        float audioTimeOffset = music.GetTime() - zoomInDuration;
        if (audioTimeOffset < 0)
        {
            yield return new WaitForSeconds(-audioTimeOffset);
            audioTimeOffset = music.GetTime() - zoomInDuration;
        }
        
        cinematicSkeleton.gameObject.SetActive(true);
        // Applied before setting the animation and advancing it by the music offset, so the
        // skeleton starts in step with the soundtrack.
        cinematicSkeleton.AnimationState.Apply(cinematicSkeleton.skeleton);
        cinematicSkeleton.AnimationState.SetAnimation(0, "Cutscene", false);
        cinematicSkeleton.Update(audioTimeOffset);
        cinematicSkeleton.AnimationState.Event += OnSpineCinematicEvent;
        
        // Kills any running tween on the overlay so the fade starts cleanly.
        overlayImage.DOKill();
        overlayImage.DOFade(0, spineAnimationFadeInDuration);

        // The cutscene is non-looping, so track 0 eventually reports complete.
        while (!cinematicSkeleton.AnimationState.GetCurrent(0).IsComplete)
        {
            yield return null;
        }

        // Unsubscribed so later events from this skeleton no longer reach the landscape.
        cinematicSkeleton.AnimationState.Event -= OnSpineCinematicEvent;
        cinematicSkeleton.gameObject.SetActive(false);

        landscape.gameObject.SetActive(false);
        gameCamera.SetActive(true);

        cinematicAnimation.Play(jumpInPlaneClip);

        // Looping jump on track 0 while the jump-in-plane clip plays, until Animation_OnDogJumps
        // replaces it.
        dogRunSkeleton.AnimationState.SetAnimation(0, "Scruffy_jump", true);
        
        while (cinematicAnimation.isPlaying)
        {
            yield return null;
        }
        
        planeController.Plane.SetPilotVisible(true);
        planeController.Plane.TurnOn();
        
        // Called before deactivation, which also ends this coroutine.
        onDone?.Invoke();
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Gets called from the Spine animation and triggers any side effect of the integrated sceme.
    /// </summary>
    private void OnSpineCinematicEvent(TrackEntry trackEntry, Spine.Event e)
    {
        // Events are matched by name; any other name is ignored.
        switch (e.data.name)
        {
            case "StartFire":
                landscape.StartFire();
                break;

            case "Camera_CloseUp":
                landscape.StartCloseup();
                break;
        }
    }
    
    /// <summary>
    /// Triggered from the animation component, silimar to the above methods, but these methods are also usable from
    /// the non-Spine part of the cinematic.
    /// </summary>
    private void Animation_OnDogJumps()
    {
        // Non-looping and replaces the looping jump on track 0.
        dogRunSkeleton.AnimationState.SetAnimation(0, "Scruffy_jump_BIG", false);
    }
    
    /// <summary>
    /// Triggered from the animation component, see above method for description.
    /// </summary>
    private void Animation_OnDoorOpen()
    {
        // The door is optional in the scene.
        if (HangarDoor.Instance != null)
        {
            HangarDoor.Instance.Open();
        }
    }

    /// <summary>
    /// Triggered from the animation component, see above methods for description.
    /// </summary>
    private void Animation_OnDoorShake()
    {
        // CameraShaker.Effect finds the shaker lazily if it was not set yet.
        CameraShaker.Effect.Shake(cameraShakeOnDoorOpen);
    }
}
