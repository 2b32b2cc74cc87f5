using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A MonoBehaviour with one current instance per type T, reached through Instance, and a register
/// of all live instances for types that keep several in the scene.
/// </summary>
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    /// <summary>
    /// Every awakened instance that has not been destroyed yet, in the order they woke up.
    /// </summary>
    protected static List<T> instances = new List<T>();

    private static T instance;

    public static T Instance
    {
        get
        {
            // Falls back to a scene search when Instance is read before Awake has run.
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }

            return instance;
        }
    }

    protected virtual void Awake()
    {
        // The last awakened instance wins.
        instance = this as T;

        if (!instances.Contains(instance))
        {
            instances.Add(instance);
        }
    }

    protected virtual void OnDestroy()
    {
        instances.Remove(this as T);

        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}
