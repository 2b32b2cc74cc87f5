/*
 * Places a line renderer along the plane's downward flight angle, passes that angle to the line's
 * material copy made in Awake, and exposes a matching Height.
 */
using UnityEngine;

public class DiveHint : MonoBehaviour
{

  // PUBLIC MEMBERS AND METHODS

  #region Public Members and Methods

  public float Height { get; private set; }

  public void UpdateShape()
  {
    Vector2 speed = PlaneController.Instance.Speed.normalized;
    // Leftward motion reuses the last rightward direction.
    if (speed.x >= 0)
    {
      lastValidSpeed = speed;
    }
    else
    {
      speed = lastValidSpeed;
    }
    // Radians below horizontal, clamped to 0..1; climbing gives 0, and a steep dive such as (0.5,
    // -0.87) gives 1.05, clamped to 1.
    float a = Mathf.Atan2(-speed.y, speed.x);
    float angle = Mathf.Clamp01(a);

    lineMaterial.SetFloat("_MinAngle", angle);

    Vector2 offset = new Vector2(-Mathf.Sin(angle), -Mathf.Cos(angle));
    Vector2 angledOffsetVector = new Vector2(
      Mathf.Cos(angle) * angledOffset,
      -Mathf.Sin(angle) * angledOffset);

    lineRenderer.transform.localPosition = (Vector3)(
      offset * scale +
      angledOffsetVector +
      hardOffset);

    // Height falls linearly from scale at angle 0 to half of scale at angle 1.
    Height = scale * Mathf.Lerp(1, 0.5f, angle);
  }

  #endregion // Public Members and Methods

  // PRIVATE METHODS

  #region Private Methods

  private void Awake()
  {
    lineMaterial = lineRenderer.material;
  }

  private void OnDestroy()
  {
    Destroy(lineMaterial);
  }

  #endregion // Private Methods

  // PRIVATE MEMBERS

  #region Private Members

  [SerializeField]
  private float scale = 0;

  [SerializeField]
  private Renderer lineRenderer;

  [SerializeField]
  private Transform arrowTip;

  [SerializeField]
  private Vector2 hardOffset;

  [SerializeField]
  private float angledOffset;

  private Vector2 lastValidSpeed;

  private Material lineMaterial;

  #endregion // Private Members

}
