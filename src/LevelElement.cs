/*
 * Keeps a static registry of live level elements so DestroyAll can remove them. Subclasses that
 * override Awake or OnDestroy must call base to keep the registry right.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelElement : MonoBehaviour
{
    private static readonly List<LevelElement> instances = new List<LevelElement>();

    public static void DestroyAll()
    {
        while(instances.Count > 0)
        {
            LevelElement levelElement = instances[0];
            // Removing the entry before Destroy keeps the loop finite, because Unity defers
            // destruction and OnDestroy only runs later.
            instances.RemoveAt(0);
            if (levelElement != null)
            {
                Destroy(levelElement.gameObject);
            }
        }
    }

    protected virtual void Awake()
    {
        instances.Add(this);
    }

    protected virtual void OnDestroy()
    {
        instances.Remove(this);
    }
}
