/*
 * Controls one wreckage piece after PlaneWreckage.Emit passes it a launch speed and a fire effect
 * prefab. Initialize pushes the piece in a random direction with a random spin. Each frame, Update
 * sets its drag by whether it is in the Water layer and keeps a pooled fire effect burning only
 * while it is out of water. Leaving a CaveOpening destroys the piece.
 */
using UnityEngine;

/// <summary>
/// Represents a collision detector for the PlaneWreckage script,
/// just to push wreckage chunks at random rotations and initial speed
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class PlaneWreckageChunk : MonoBehaviour
{
    /// <summary>
    /// This is set per chunk in the inspector; when it is false, UpdateFire returns at once and
    /// this chunk never burns.
    /// </summary>
    [SerializeField]
    private bool emitFire;

    private PooledEffect fireEffectPrefab;
    private CollisionDetector collisionDetector;
    private PooledEffect fireEffect;
    private Rigidbody2D myRigidbody;

    public bool EmitFire
    {
        get => emitFire;
    }

    /// <summary>
    /// Until this runs, fireEffectPrefab is null and UpdateFire does nothing.
    /// </summary>
    public void Initialize(Vector2 speed, PooledEffect fireEffectPrefab)
    {
        this.fireEffectPrefab = fireEffectPrefab;
        Push(speed);
    }

    private void Awake()
    {
        myRigidbody = GetComponent<Rigidbody2D>();
        GameObjectHelper.AddOrGetComponent<BubbleEmitter>(gameObject);
        collisionDetector = GameObjectHelper.AddOrGetComponent<CollisionDetector>(gameObject);
        // Ties OnCaveOpeningExit to CaveOpening through the collision detector, so the chunk
        // destroys itself there.
        collisionDetector.AddListener("CaveOpening", null, OnCaveOpeningExit);
    }

    private void Update()
    {
        UpdateFire();
        UpdateInWaterBehaviour();
    }

    private void OnCaveOpeningExit()
    {
        Destroy(gameObject);
    }

    private void UpdateInWaterBehaviour()
    {
        // In water, drag 1.4 and angular drag 2 slow the piece and its spin; out of water, 0 and
        // 0.05 let it fly almost freely.
        if (collisionDetector.IsInLayer("Water"))
        {
            myRigidbody.drag = 1.4f;
            myRigidbody.angularDrag = 2f;
        }
        else
        {
            myRigidbody.drag = 0;
            myRigidbody.angularDrag = 0.05f;
        }
    }

    private void UpdateFire()
    {
        if (!emitFire) return;
        if (fireEffectPrefab == null) return;

        // Water retires the current effect and clears the reference. Out of water, a new effect
        // parented to the chunk is played whenever none exists or the last one has retired, so the
        // fire relights after the piece leaves water.
        if (collisionDetector.IsInLayer("Water"))
        {
            if (fireEffect != null)
            {
                fireEffect.Retire();
                fireEffect = null;
            }
        }
        else if (fireEffect == null || fireEffect.IsRetired)
        {
            fireEffect = PooledEffect.Play(fireEffectPrefab, transform.position, Quaternion.identity, transform, null);
        }
    }

    private void Push(Vector2 speed)
    {
        // A random angle r gives the unit direction (sin r, cos r); for example, r = π/2 gives (1,
        // 0), a rightward kick of force 500 added to the emit speed scaled by 60.
        float r = Mathf.PI * 2 * Random.value;
        Vector3 dir = new Vector3(Mathf.Sin(r), Mathf.Cos(r), 0);

        transform.rotation =
            Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f),
                Random.Range(0f, 360f));

        Rigidbody2D rigidbody = GetComponent<Rigidbody2D>();
        rigidbody.AddForce(dir * 500);
        rigidbody.AddForce(speed * 60);
        rigidbody.MoveRotation(Random.Range(0f, 360f));
        rigidbody.angularVelocity = Random.Range(-10f, 10f);
    }
}
