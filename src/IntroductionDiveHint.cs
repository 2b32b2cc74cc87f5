/*
 * Singleton overlay that rebuilds each frame a strip mesh from the plane toward a target altitude:
 * a quarter circle of topRadius, a vertical run of height, a quarter circle of bottomRadius and a
 * straight end. Update computes arc lengths and the fade, then runs UpdateValues, UpdateOffsets,
 * RegenerateMesh and UpdateMaterial in that order, each reading fields the previous one set. UV x
 * holds distance along the path, which _Start and _ShowRange refer to. Static methods lazily
 * create, hide or destroy the shared instance.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Draws a radial overlay hint used in the introduction. Highlights where the player should
/// crash, inviting them to take the dive.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class IntroductionDiveHint : MonoBehaviour
{
  #region Inspector Fields

  [Header("Resources")]
  [SerializeField]
  private Shader shader = null;

  [Header("References")]
  [SerializeField]
  private Transform arrowPoint = null;

  [Header("Settings")]
  [SerializeField]
  private float topRadius = 0;

  [SerializeField]
  private float bottomRadius = 0;

  [SerializeField]
  private float lineWidth = 0;

  [SerializeField]
  private float straightEndLength = 0;

  [SerializeField]
  private float height = 0;

  [SerializeField]
  [Range(1, 30)]
  private int segments = 0;

  [SerializeField]
  private float speed = 0;

  [SerializeField]
  private float lineLength = 0;

  [SerializeField]
  private float showRange = 0;

  [SerializeField]
  private float showStart = 0;

  [SerializeField]
  private float planeOffsetDistance = 0;

  [SerializeField]
  private float fadeInDuration = 0;

  /// <summary>
  /// planePosition and planeAngle are overwritten from PlaneController when one exists, and fade
  /// every frame; otherwise the inspector values drive the shape, including in edit mode.
  /// </summary>
  [Header("Input")]
  [SerializeField]
  private Vector3 planePosition = new Vector3();

  [SerializeField]
  private float planeAngle = 0;

  [SerializeField]
  private float targetAltitude = 0;

  [SerializeField]
  private float fade = 0;

  #endregion // Inspector Fields

  // PUBLIC MEMBERS AND METHODS

  #region Public Members and Methods

  public static void Construct()
  {
    if (instance == null)
    {
      instance = Instantiate(Resources.Load<IntroductionDiveHint>("Other/Tutorial/IntroductionDiveHint"));
      instance.gameObject.SetActive(false);
    }
  }

  public static void Destruct(bool destroy = false)
  {
    if (instance == null)
    {
      return;
    }

    // Without destroy the instance is only hidden, and age is reset so the next showing fades in
    // again.
    if (destroy)
    {
      Destroy(instance.gameObject);
      instance = null;
    }
    else
    {
      instance.gameObject.SetActive(false);
      instance.age = 0;
    }
  }

  public static void SetAltitude(float altitude, bool instant)
  {
    if (instance == null)
    {
      Construct();
    }

    instance.gameObject.SetActive(true);

    // Compared with the last requested altitude, not the tweened value, so repeating a request
    // does not restart its tween.
    if (instance.tweenTargetAltitude == altitude)
    {
      return;
    }

    // Tweens are targeted at the transform, so this stops a previous altitude tween.
    instance.transform.DOKill();

    instance.tweenTargetAltitude = altitude;

    if (instant)
    {
      instance.targetAltitude = instance.tweenTargetAltitude;
      // Rebuilds immediately so the new altitude is drawn without waiting for the next frame.
      instance.Update();
    }
    else
    {
      DOTween.To(
            () => instance.targetAltitude,
            value => instance.targetAltitude = value,
            instance.tweenTargetAltitude, 1)
        .SetEase(Ease.InOutSine)
        .SetTarget(instance.transform);
    }
  }

  #endregion // Public Members and Methods

  // PRIVATE METHODS

  #region Private Methods

  private void Awake()
  {
    material = new Material(shader);

    MeshRenderer renderer = GetComponent<MeshRenderer>();
    renderer.material = material;

    Update();
  }

  private void OnDestroy()
  {
    Destroy(material);
  }

  private void Update()
  {
    // Quarter-circle arc lengths, πr/2; topRadius 2 gives about 3.14. They fix where each part
    // begins along the path.
    topCornerCircumference = Mathf.PI * 0.5f * topRadius;
    bottomCornerCircumference = Mathf.PI * 0.5f * bottomRadius;

    age += Time.unscaledDeltaTime;
    fade = EasingHelper.EaseInOutSine(Mathf.Clamp01(age / fadeInDuration));

    UpdateValues();
    UpdateOffsets();
    RegenerateMesh();
    UpdateMaterial();
  }

  private void UpdateValues()
  {
    if (PlaneController.Instance == null)
    {
      return;
    }

    Vector2 dir = PlaneController.Instance.Speed.normalized;
    if (dir.x >= 0)
    {
      // Radians below horizontal, within -π/2..π/2; leftward motion keeps the previous value.
      planeAngle = Mathf.Atan(-dir.y / dir.x);
    }
    // else retain last valid angle

    planePosition = PlaneController.Instance.transform.position;
  }

  private void UpdateOffsets()
  {
    // Flip axis based on position. If the visual purpose of this thing is changed too much,
    // this will have to be changed.
    float vertical = Mathf.Abs(planePosition.y - targetAltitude);
    // A plane below the target mirrors the mesh vertically, so the same downward-curving path
    // points upward.
    bool goingDown = (planePosition.y - targetAltitude) < 0;
    transform.localScale = new Vector3(1, goingDown ? -1 : 1, 1);

    // Since we use the angle of the speed to scale along the line, this must be
    // exactly the same, but we can't just assign angle = planeAngle since we scaled the panel
    // using abs
    float angle = (goingDown ? -1 : 1) * planeAngle;

    if (vertical > bottomRadius)
    {
      if (vertical < bottomRadius + topRadius)
      {
        // From arc angle φ the remaining drop is topRadius·cos φ + bottomRadius, so φ is raised
        // until that fits the gap; with top 2, bottom 1 and vertical 2 the minimum is π/3, two
        // thirds along the top arc.
        angle = Mathf.Max(angle, Mathf.PI / 2 - Mathf.Asin((vertical - bottomRadius) / topRadius));
        height = 0;
      }
      else
      {
        // The gap exceeds both radii, so the excess becomes the vertical run; top 2, bottom 1 and
        // vertical 5 give height 2.
        height = vertical - bottomRadius - topRadius;
      }

      // InverseLerp clamps, so a climbing plane starts at the top of the arc.
      float bottomCornerAngleBasedOnPlaneAngle = Mathf.Clamp01(Mathf.InverseLerp(0, Mathf.PI / 2, angle));
      showStart = bottomCornerAngleBasedOnPlaneAngle * topCornerCircumference;
    }
    else
    {
      // The gap fits in the bottom arc, so the plane angle is ignored and the start is where the
      // remaining drop bottomRadius·(1 − sin β) equals the gap; bottom 1 and vertical 0.5 give β =
      // π/6 and showStart = topC + botC/3.
      angle = 0;
      height = 0;

      if (-(vertical - bottomRadius) < bottomRadius)
      {
        angle = Mathf.Max(angle, Mathf.PI / 2 - Mathf.Asin(-(vertical - bottomRadius) / bottomRadius));
      }
      else
      {
        // Reached only when vertical is 0, giving angle 0 and a start at the end of the bottom
        // arc.
        angle = Mathf.Max(angle, Mathf.PI / 2 - Mathf.Asin(1 - (-(vertical - bottomRadius) - bottomRadius) / bottomRadius));
      }

      float bottomCornerAngleBasedOnPlaneAngle = Mathf.Clamp01(Mathf.InverseLerp(Mathf.PI / 2, 0, angle));
      showStart = topCornerCircumference + bottomCornerAngleBasedOnPlaneAngle * bottomCornerCircumference;
    }

    transform.position = planePosition;
  }

  private void RegenerateMesh()
  {
    MeshFilter filter = GetComponent<MeshFilter>();
    if (filter.sharedMesh == null)
    {
      filter.sharedMesh = new Mesh();
    }
    Mesh mesh = filter.sharedMesh;
    mesh.Clear();

    // Two vertices per sample across both arcs plus two for the straight end; segments 10 gives 46
    // vertices.
    Vector3[] vertices = new Vector3[(segments + 1) * 2 * 2 + 2];
    Vector2[] uvs = new Vector2[vertices.Length];
    // Sized above the quads written below; unwritten entries stay 0 and form zero-area triangles.
    int[] triangles = new int[(vertices.Length - 1) * 2 * 3 + 2 * 3];

    float angle;
    // This offset shifts the whole path so its point at showStart lands on the local origin, where
    // the plane is.
    Vector3 offset = GetPointOnLine(showStart, topCornerCircumference, bottomCornerCircumference, out angle);

    if (arrowPoint != null)
    {
      float arrowPointAngle;
      // The difference of two offsets is the arrow's position on the path, moving from
      // planeOffsetDistance to showRange past the start as fade rises.
      Vector3 arrowPointOffset = offset - GetPointOnLine(showStart + Mathf.Lerp(planeOffsetDistance, showRange, fade), topCornerCircumference, bottomCornerCircumference, out arrowPointAngle);
      arrowPoint.localPosition = arrowPointOffset;
      // Multiplying by scale.y mirrors the rotation when the mesh is flipped.
      arrowPoint.rotation = Quaternion.Euler(0, 0, arrowPointAngle * Mathf.Rad2Deg * transform.localScale.y);
    }

    // Top corner
    for (int i = 0; i < segments + 1; ++i)
    {
      float alpha = (float)i / segments;
      float beta = alpha * Mathf.PI * 0.5f;
      Vector3 circleOffset = new Vector3(Mathf.Sin(beta), Mathf.Cos(beta));
      vertices[0 + i * 2] = (topRadius + lineWidth * 0.5f) * circleOffset + offset;
      vertices[1 + i * 2] = (topRadius - lineWidth * 0.5f) * circleOffset + offset;
      // UV x is distance along the path: the top arc covers 0..topC and the bottom arc starts at
      // topC + height.
      Vector2 uv = Vector2.right * alpha * topCornerCircumference;
      uvs[0 + i * 2] = uv;
      uvs[1 + i * 2] = uv;
    }

    // Bottom corner
    Vector3 bottomOffset = Vector3.right * (topRadius + bottomRadius) + Vector3.down * height + offset;
    float bottomUV = topCornerCircumference + height;

    for (int i = 0; i < segments + 1; ++i)
    {
      float alpha = (float)i / segments;
      float beta = alpha * Mathf.PI * 0.5f;
      // Runs from the left of the bottom centre to directly below it, curving into the horizontal
      // straight end.
      Vector3 circleOffset = new Vector3(Mathf.Sin(-Mathf.PI / 2 - beta), Mathf.Cos(-Mathf.PI / 2 - beta));
      vertices[0 + (segments + 1) * 2 + i * 2] = (bottomRadius - lineWidth * 0.5f) * circleOffset + bottomOffset;
      vertices[1 + (segments + 1) * 2 + i * 2] = (bottomRadius + lineWidth * 0.5f) * circleOffset + bottomOffset;
      Vector2 uv = Vector2.right * (bottomUV + alpha * bottomCornerCircumference);
      uvs[0 + (segments + 1) * 2 + i * 2] = uv;
      uvs[1 + (segments + 1) * 2 + i * 2] = uv;
    }

    // Add a straight part at the bottom
    vertices[vertices.Length - 2 + 0] = bottomOffset + new Vector3(straightEndLength, -bottomRadius + lineWidth * 0.5f);
    vertices[vertices.Length - 2 + 1] = bottomOffset + new Vector3(straightEndLength, -bottomRadius - lineWidth * 0.5f);
    uvs[vertices.Length - 2 + 0] = Vector2.right * (topCornerCircumference + bottomCornerCircumference + height + straightEndLength);
    uvs[vertices.Length - 2 + 1] = Vector2.right * (topCornerCircumference + bottomCornerCircumference + height + straightEndLength);

    // Each step joins one vertex pair to the next; step segments bridges the last top pair and the
    // first bottom pair across the vertical run.
    for (int i = 0; i < (segments + 1) * 2 - 1; ++i)
    {
      int index = i * 2 * 3;
      int vindex = i * 2;
      triangles[0 + index] = 0 + vindex;
      triangles[1 + index] = 2 + vindex;
      triangles[2 + index] = 3 + vindex;
      triangles[3 + index] = 0 + vindex;
      triangles[4 + index] = 3 + vindex;
      triangles[5 + index] = 1 + vindex;
    }

    {
      int index = triangles.Length - 6;
      int vindex = vertices.Length - 4;
      triangles[0 + index] = 0 + vindex;
      triangles[1 + index] = 2 + vindex;
      triangles[2 + index] = 3 + vindex;
      triangles[3 + index] = 0 + vindex;
      triangles[4 + index] = 3 + vindex;
      triangles[5 + index] = 1 + vindex;
    }

    mesh.vertices = vertices;
    mesh.uv = uvs;
    mesh.triangles = triangles;
    mesh.RecalculateBounds();
  }

  private Vector3 GetPointOnLine(float distanceOnLine, float topCornerCircumference, float bottomCornerCircumference, out float angle)
  {
    distanceOnLine = Mathf.Min(distanceOnLine, topCornerCircumference * 2 + height + straightEndLength);
    Vector3 offset = Vector3.zero;

    // Returns the negated path point measured from the top arc's centre; angle is π/2 at the top,
    // 0 down the vertical run and back to π/2 at the straight end. Halfway round the top arc, φ
    // and angle are both π/4.
    if (distanceOnLine < topCornerCircumference)
    {
      float cornerPercent = distanceOnLine / topCornerCircumference;
      float phi = cornerPercent * Mathf.PI * 0.5f;
      offset = -topRadius * new Vector3(Mathf.Sin(phi), Mathf.Cos(phi));
      angle = Mathf.PI / 2 - phi;
    }
    else if (distanceOnLine < topCornerCircumference + height)
    {
      offset = new Vector3(-topRadius, distanceOnLine - topCornerCircumference);
      angle = 0;
    }
    else if (distanceOnLine < topCornerCircumference + bottomCornerCircumference + height)
    {
      Vector3 heightOffset = new Vector3(-topRadius - bottomRadius, height);
      float cornerPercent = (distanceOnLine - topCornerCircumference - height) / bottomCornerCircumference;
      float phi = -Mathf.PI / 2 - cornerPercent * Mathf.PI * 0.5f;
      offset = heightOffset - bottomRadius * new Vector3(Mathf.Sin(phi), Mathf.Cos(phi));
      angle = -Mathf.PI / 2 - phi;
    }
    else
    {
      float offsetAmount = distanceOnLine - (topCornerCircumference + bottomCornerCircumference + height);
      offset = new Vector3(-topRadius - bottomRadius - offsetAmount, height + bottomRadius);
      angle = Mathf.PI / 2;
    }

    return offset;
  }

  private void UpdateMaterial()
  {
    material.SetFloat("_Speed", speed);
    material.SetFloat("_Width", lineLength);
    // The visible part begins planeOffsetDistance past the plane's point on the path, and its
    // length grows with fade.
    material.SetFloat("_Start", showStart + planeOffsetDistance);
    material.SetFloat("_ShowRange", fade * showRange - planeOffsetDistance);
  }

  #endregion

  // PRIVATE MEMBERS

  #region Private Members

  private static IntroductionDiveHint instance = null;

  private Material material;

  private float topCornerCircumference;
  private float bottomCornerCircumference;

  private float tweenTargetAltitude = 0;

  private float age = 0;

  #endregion // Private Members

}
