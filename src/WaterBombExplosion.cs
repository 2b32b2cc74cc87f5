/*
 * A pooled splash effect whose collider radius comes from the plane settings and which records
 * whether the drop was acrobatic, for code that reads IsAcrobatic.
 */
using UnityEngine;

public class WaterBombExplosion : PooledEffect
{
    #region Fields

    [SerializeField]
    private CircleCollider2D splashCollider;

    #endregion

    #region Properties

    public bool IsAcrobatic { get; private set; }

    #endregion

    #region Methods

    public void Initialize(PlaneControllerSettings settings, bool isAcrobatic)
    {
        splashCollider.radius = settings.BombSplashColliderRadius;
        IsAcrobatic = isAcrobatic;
    }

    #endregion
}
