/*
 * Screen-space bar that shows a fire level through a per-instance copy of the bar image's
 * material, with an alert once the level reaches full. It can send a burst of items toward a
 * fire's screen position. It can also play explosion effects at locator points, converting each
 * screen point to a world position on the z = 0 plane. The copied material is created in
 * OnInitialize and destroyed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireBarScreen : AbstractScreen<FireBarScreen>
{
   [Header("Settings")]
   [SerializeField]
   private int burstCount;
   [SerializeField]
   private Vector3 burstOffsetToFire;

   [Header("Resources")]
   [SerializeField]
   private PooledEffect barExplosionEffectPrefab;
   [SerializeField]
   private AudioSource fireBarExplosionSound;

   [Header("References")]
   [SerializeField]
   private UnityEngine.UI.Image fireImage;
   [SerializeField]
   private GameObject alert;
   [SerializeField]
   private Transform fireInputLocator;
   [SerializeField]
   private BurstContainer burstContainer;
   [SerializeField]
   private List<Transform> barExplosionLocators;

   private Material generatedMaterial;

   public FireBarScreen()
   {
   }

   public void ShowBurst(Fire fire)
   {
      // The offset is applied in world space before projecting. The depth is then dropped, so the
      // burst target lies at z 0 in screen coordinates.
      Vector3 firePositionOnScreen = Camera.main.WorldToScreenPoint(fire.transform.position + burstOffsetToFire);

      Vector3 targetPosition = new Vector3(
         firePositionOnScreen.x,
         firePositionOnScreen.y,
         0.0f);

      burstContainer.Tween(targetPosition, burstCount);
   }

   public void SetFireFactor(float fireFactor)
   {
      // The copied material must exist, which OnInitialize ensures from Awake. Changing the copy
      // leaves the shared material unchanged.
      generatedMaterial.SetFloat("_FireFill", fireFactor);

      // The alert shows at a factor of 1 or more, for example 1.2, and hides below 1.
      alert.SetActive(fireFactor >= 1);
   }

   public void Explode()
   {
      foreach (var transform in barExplosionLocators)
      {
         // Each locator's position is treated as a screen point and projected onto the z = 0
         // plane.
         Vector3 position = GetScreenPointToWorldPosition(transform.position);
         // Effects are parented under the camera positioner's transform.
         PooledEffect.Play(barExplosionEffectPrefab, position, CameraPositioner.Instance.transform);
      }

      CameraShaker.Effect.Shake(0.6f, false, true);
      Audio.PlaySound(fireBarExplosionSound);
   }

   protected override void OnInitialize()
   {
      generatedMaterial = new Material(fireImage.material);
      fireImage.material = generatedMaterial;
   }

   protected override void OnShow()
   {
      gameObject.SetActive(true);
   }

   protected override void OnHide()
   {
      gameObject.SetActive(false);
   }

   private void OnDestroy()
   {
      Destroy(generatedMaterial);
   }

   private Vector3 GetScreenPointToWorldPosition(Vector3 screenPoint)
   {
      Ray ray = Camera.main.ScreenPointToRay(screenPoint);
      // A plane facing Vector3.back through the origin is the z = 0 plane. Raycast gives the
      // distance along the ray, and origin plus direction times distance is the hit point.
      UnityEngine.Plane plane2d = new UnityEngine.Plane(Vector3.back, Vector3.zero);
      plane2d.Raycast(ray, out var distance);

      return ray.origin + ray.direction * distance;
   }
}
