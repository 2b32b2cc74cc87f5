using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gives one map segment its own fire material so its fill and animation time can be driven
/// independently of other segments sharing the same source material.
/// </summary>
public class FireMapSegment : MonoBehaviour
{

  // PUBLIC METHODS

  #region Public Methods

  public void SetFireFactor(float fireFactor, bool instant = true)
  {
    float originalFactor = this.fireFactor;
    this.fireFactor = fireFactor;
    InitializeIfNeeded();

    // Rising fire, or any instant request, snaps the fill; only a drop is animated, after a 0.5 s
    // delay, so the flush reads as a response to the drop.
    if (instant || fireFactor > originalFactor)
    {
      // Make flush instantly.
      fireMaterial.SetInt("_IsFlushed", 0);
      fireMaterial.DOKill();
      fireMaterial.SetFloat("_Fill", fireFactor);
    }
    else if (fireFactor < originalFactor)
    {
      // Tween the flush.
      fireMaterial.SetInt("_IsFlushed", 1);
      // This is the same material instance as fireMaterial, since InitializeIfNeeded assigns it
      // back to the image.
      fireImage.material.DOKill();

      fireMaterial
        .DOFloat(fireFactor, "_Fill", 0.5f)
        .SetDelay(0.5f);
    }
  }

  #endregion // Public Methods

  // PRIVATE METHODS

  #region Private Methods

  private void Awake()
  {
    // Lazy initialize it because it will be constructed early.
    InitializeIfNeeded();
  }

  /// <summary>
  /// The material was created with new Material, so the segment owns it and must destroy it.
  /// </summary>
  private void OnDestroy()
  {
    // Clean up the material when we leave or screens will change due to scene
    // changes and the material won't be updated everywhere.
    Destroy(fireMaterial);
  }

  private void Update()
  {
    // The animated time only advances while fully burning, so partially filled segments freeze
    // their fire animation.
    if (fireFactor == 1)
    {
      time += Time.deltaTime;
      fireMaterial.SetFloat("_CustomTime", time);
    }
  }

  private void InitializeIfNeeded()
  {
    if (fireMaterial != null)
    {
      // Fire material has already been set up.
      return;
    }

    // A random start time of 0 to 10 s keeps segments from animating in lockstep.
    time = Random.Range(0f, 10f);

    // Create a new fire material for controlling the wildfire individually.
    fireMaterial = new Material(fireImage.material);
    fireImage.material = fireMaterial;
  }

  #endregion // Private Methods

  // PRIVATE MEMBERS

  #region Private Members

  /// <summary>
  /// The fire image of the map.
  /// </summary>
  [SerializeField]
  private Image fireImage;

  /// <summary>
  /// The material created from the fire image the map has, which can be
  /// manipulated for animation purposes.
  /// </summary>
  private Material fireMaterial;

  private float time;

  private float fireFactor = 1f;

  #endregion // Private Members

}
