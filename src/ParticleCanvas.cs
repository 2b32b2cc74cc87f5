using UnityEngine;

/// <summary>
/// Canvas that renders particle effects over the UI. Play is the UI version of PooledEffect.Play:
/// the effect is pooled the same way and placed under this canvas.
/// </summary>
public class ParticleCanvas : SingletonMonoBehaviour<ParticleCanvas>
{
    /// <summary>
    /// Without a particle canvas in the scene the effect plays under the pool's default parent.
    /// </summary>
    public static T Play<T>(T prefab, Vector3 position) where T : PooledEffect
    {
        ParticleCanvas canvas = Instance;
        Transform parent = canvas != null ? canvas.transform : null;

        return (T)PooledEffect.Play(prefab, position, parent);
    }
}
