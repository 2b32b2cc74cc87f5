using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers and extensions for game objects, transforms and components.
/// </summary>
public static class GameObjectHelper
{
    /// <summary>
    /// Puts a transform back at its parent's origin: zero local position, no rotation, unit scale.
    /// </summary>
    public static void Reset(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Moves transform to the world position of source.
    /// </summary>
    public static void TakeOverPosition(Transform transform, Transform source)
    {
        transform.position = source.position;
    }

    public static T AddOrGetComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            component = gameObject.AddComponent<T>();
        }

        return component;
    }

    public static T GetOrCreateComponent<T>(this GameObject gameObject) where T : Component
    {
        return AddOrGetComponent<T>(gameObject);
    }

    /// <summary>
    /// Instantiates prefab under parent and returns its component T. Unless resetTransform is
    /// false, the copy sits at the parent's origin with no rotation and unit scale.
    /// </summary>
    public static T InstantiateAsChild<T>(GameObject parent, GameObject prefab, bool resetTransform = true) where T : Component
    {
        GameObject instance = Object.Instantiate(prefab, parent.transform);
        if (resetTransform)
        {
            instance.transform.Reset();
        }

        return instance.GetComponent<T>();
    }

    /// <summary>
    /// Destroys at once every child object, at any depth, that holds a T. The object itself is
    /// kept even if it holds one.
    /// </summary>
    public static void DestroyImmidiateAllChildrenWithComponent<T>(GameObject gameObject) where T : Component
    {
        foreach (T component in gameObject.GetComponentsInChildren<T>(true))
        {
            if (component != null && component.gameObject != gameObject)
            {
                Object.DestroyImmediate(component.gameObject);
            }
        }
    }

    /// <summary>
    /// All T on the component's object and below it, inactive ones included.
    /// </summary>
    public static List<T> GetComponentsInChildrenAsList<T>(this Component component)
    {
        return new List<T>(component.GetComponentsInChildren<T>(true));
    }

    public static void SetLayerRecursively(this GameObject gameObject, string layerName)
    {
        SetLayerRecursively(gameObject, LayerMask.NameToLayer(layerName));
    }

    private static void SetLayerRecursively(GameObject gameObject, int layer)
    {
        gameObject.layer = layer;

        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            SetLayerRecursively(gameObject.transform.GetChild(i).gameObject, layer);
        }
    }

    /// <summary>
    /// Destroys every child of the object; the object itself stays.
    /// </summary>
    public static void DestroyAllChildren(this GameObject gameObject)
    {
        for (int i = gameObject.transform.childCount - 1; i >= 0; i--)
        {
            Object.Destroy(gameObject.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// The first direct child with the given name, or null.
    /// </summary>
    public static GameObject FindChildByName(this GameObject gameObject, string name)
    {
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            Transform child = gameObject.transform.GetChild(i);
            if (child.name == name)
            {
                return child.gameObject;
            }
        }

        return null;
    }
}
