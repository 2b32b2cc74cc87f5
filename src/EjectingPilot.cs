/*
 * Drives an ejected pilot after it leaves a plane: Initialize sets a starting velocity and facing,
 * then picks one of three plans: fly by, open a parachute, or slam into the camera. For the first
 * two plans, Update applies gravity, moves the pilot and scales it by depth each frame, while
 * FixedUpdate damps the shared velocity once per physics step. The slam plan skips both and is
 * driven only by DOTween tweens, which OnDestroy kills. Opening the parachute changes drag and
 * gravityForce on this instance, so the later motion depends on that order.
 */
using DG.Tweening;
using UnityEngine;

public class EjectingPilot : LevelElement
{
    [Header("Resources")]
    [SerializeField][AssetDropdown("Audio/SFX/Gameplay/Ejects", typeof(AudioSource), true)]
    private AudioSource slamIntoScreenSound;

    [SerializeField]
    private float flybySoundDelay = 0.2f;
    [SerializeField][AssetDropdown("Audio/SFX/Gameplay/Ejects", typeof(AudioSource), true)]
    private AudioSource flybySound;

    [Header("References")]
    [SerializeField] private Animator animator;

    [Header("Settings")]
    [SerializeField] private float ejectUpForce;
    [SerializeField] private float randomVelocityScale;
    [SerializeField] private float followPlaneFactor;
    [SerializeField] private float planeFollowVelocityMax;
    [SerializeField] private float ejectForceZ;
    [SerializeField] private float gravityForce;
    [SerializeField] private float drag;
    [SerializeField] private float distanceBasedScale;
    [SerializeField] private float animatedTowardsCameraThreshold;

    [Space]
    [SerializeField] private float parachuteChance;
    [SerializeField] private float parachuteDistanceBasedScale;
    [SerializeField] private float parachuteOpenDelayMin;
    [SerializeField] private float parachuteOpenDelayMax;
    [SerializeField] private float parachuteDragScale;
    [SerializeField] private float parachuteGravityScale;

    [Space]
    [SerializeField] private float slamAgainstScreenDelay;
    [SerializeField] private float slamCameraScale;
    [SerializeField] private Vector3 slamCameraOffset;

    [Space]
    [SerializeField] private float flyBySoundChance;

    private Vector3 velocity;

    private Plan plan;

    private bool isParachuteOpen;
    private float parachuteOpenDelay;

    private float age;

    private enum Plan
    {
        FlyBy,
        OpenParachute,
        SlamAgainstScreen
    }

    public void Initialize(Vector3 position, Vector2 planeVelocity, Vector3 planeUp, bool slamAgainstScreen)
    {
        transform.position = position;

        // A random sideways speed is blended toward the scaled plane velocity; the faster the
        // plane, the more the pilot follows it, for example a plane speed of 5 with
        // planeFollowVelocityMax 10 gives a 0.5 blend, halfway between the two.
        Vector3 randomizedVelocity = Vector3.right * Random.Range(-randomVelocityScale, randomVelocityScale);
        Vector3 planeVelocity3d = planeVelocity * followPlaneFactor;

        float planeFollowVelocityScale = Mathf.Clamp01(planeVelocity.magnitude / planeFollowVelocityMax);
        velocity = Vector3.Lerp(randomizedVelocity, planeVelocity3d, planeFollowVelocityScale);
        // Depth speed is set after the blend, so it is always ejectForceZ whatever the plane does.
        velocity.z = ejectForceZ;

        // Negative up components are clamped to zero, so an upside-down plane never fires the
        // pilot downward.
        planeUp.y = Mathf.Max(0, planeUp.y);
        velocity += planeUp * ejectUpForce;

        // The horizontal direction has its x stretched twenty times, which pushes the facing
        // toward sideways: (0.1, 0, 0.995) becomes (2, 0, 0.995), about (0.9, 0, 0.45) once
        // normalized.
        Vector3 outSpread = MathHelper.SetY(velocity, 0).normalized;
        outSpread.x *= 20;

        transform.forward = outSpread.normalized;

        // The test reads the stretched, un-normalized outSpread, so x usually wins; in the
        // example, 0.995 plus the threshold must exceed 2 before the toward-camera animation is
        // chosen.
        bool flyTowardCamera = Mathf.Abs(outSpread.z) + animatedTowardsCameraThreshold > Mathf.Abs(outSpread.x);

        if (slamAgainstScreen)
        {
            // Slamming always uses the toward-camera animation, whatever the direction test gave.
            StartSlamPlan();
            flyTowardCamera = true;
        }
        else
        {
            bool isOpeningParachute = Random.value < parachuteChance;
            if (isOpeningParachute)
            {
                plan = Plan.OpenParachute;
                parachuteOpenDelay = Random.Range(parachuteOpenDelayMin, parachuteOpenDelayMax);
                // The parachute's depth scaling overwrites this instance's distanceBasedScale
                // field, which Update reads from then on.
                distanceBasedScale = parachuteDistanceBasedScale;
            }
            else
            {
                plan = Plan.FlyBy;
                bool playFlybySound = Random.value < flyBySoundChance;

                if (playFlybySound)
                {
                    // The fly-by sound waits flybySoundDelay seconds, and only a random share of
                    // fly-by pilots set by flyBySoundChance play it.
                    CoroutineHelper.Delay(flybySoundDelay, () => Audio.PlaySound(flybySound));
                }
            }
        }

        animator.SetBool("IsFlyingTowardsCamera", flyTowardCamera);

        SkinnedMeshRenderer[] skinnedMeshes = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer skinnedMesh in skinnedMeshes)
        {
            // Very large local bounds stop the skinned meshes from being culled while the pilot
            // moves and scales far from its spawn.
            skinnedMesh.localBounds = new Bounds(Vector3.zero, Vector3.one * 10000);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (transform != null)
        {
            transform.DOKill();
        }
    }

    private void FixedUpdate()
    {
        if (plan == Plan.SlamAgainstScreen)
        {
            return;
        }

        // Velocity is divided by drag once per physics step, so a drag of 1.05 keeps about 95
        // percent each step; a parachute multiplies drag and slows the pilot harder.
        velocity *= 1 / drag;
    }

    private void Update()
    {
        if (plan != Plan.SlamAgainstScreen)
        {
            velocity.y -= gravityForce * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;

            // Scale grows as the pilot moves toward negative z; at z = -2 with distanceBasedScale
            // 0.1 the scale is 1.2.
            transform.localScale = Vector3.one * (1 + -transform.position.z * distanceBasedScale);
        }

        age += Time.deltaTime;

        // The isParachuteOpen flag makes the parachute open only once, after the random delay has
        // passed.
        if (plan == Plan.OpenParachute && !isParachuteOpen && age > parachuteOpenDelay)
        {
            animator.SetTrigger("OpenParachute");

            drag *= parachuteDragScale;
            gravityForce *= parachuteGravityScale;

            isParachuteOpen = true;
        }
    }

    private void StartSlamPlan()
    {
        plan = Plan.SlamAgainstScreen;
        transform.forward = Vector3.back;

        // Existing tweens on the transform are killed first, so the scale and move tweens below
        // run alone.
        transform.DOKill();

        // The target is taken once from the camera position, so the pilot does not follow the
        // camera if it moves during the tween.
        Vector3 cameraTarget = Camera.main.transform.position + slamCameraOffset;

        transform
            .DOScale(slamCameraScale, slamAgainstScreenDelay)
            .SetEase(Ease.InSine);
        transform
            .DOMove(cameraTarget, slamAgainstScreenDelay)
            .SetEase(Ease.InSine)
            .OnComplete(() => animator.SetTrigger("Splat"));

        const float PILOT_SOUND_FEEDBACK_OFFSET = 0.5f;

        // The impact sound starts half a second before the tween ends, clamped at zero; a 0.3
        // second slam plays it at once.
        float delay = Mathf.Max(slamAgainstScreenDelay - PILOT_SOUND_FEEDBACK_OFFSET, 0);
        CoroutineHelper.Delay(delay, () => Audio.PlaySound(slamIntoScreenSound));
    }
}
