/*
 * Triggered action that spawns a DiveHint and, every LateUpdate, moves it to the plane. The hint
 * is shown only when water lies below the plane at a distance greater than the hint's height, and
 * it is destroyed on Deinitialize.
 */
using UnityEngine;
public class ShowDiveHintBehaviour : TriggeredStageBehaviour
{
    [SerializeField] private DiveHint diveDownHintPrefab;
    
    private DiveHint diveHint;

    protected override void Deinitialize()
    {
        base.Deinitialize();
        
        if (diveHint != null)
        {
            Destroy(diveHint.gameObject);
        }
    }

    protected override void Execute()
    {
        diveHint = Instantiate(diveDownHintPrefab);

        // Called once directly so the new hint is placed and shown or hidden in the frame it is
        // created.
        LateUpdate();
    }

    private void LateUpdate()
    {
        if (diveHint == null)
        {
            return;
        }
        
        Vector3 playerPos = PlaneController.Instance.Plane.transform.position;
        diveHint.transform.position = playerPos;

        diveHint.UpdateShape();

        // Casts straight down for up to 10000 units, against the Water layer only.
        RaycastHit2D raycast = Physics2D.Raycast(playerPos, Vector2.down, 10000, 1 << LayerMask.NameToLayer("Water"));
        bool shouldBeEnabled = raycast.collider != null && raycast.distance > diveHint.Height;
        diveHint.gameObject.SetActive(shouldBeEnabled);
    }
}
