using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

/// <summary>What a scene gives the UI tests: serialized fields, screens with child buttons, taps,
/// and an empty static animating registry.</summary>
static class UiSupport
{
    public static AnimatedButton Button(this Component o, string field) => (AnimatedButton)o.Get(field);

    public static T Child<T>(this Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>A screen or widget as a scene holds it: its references set before it wakes (a screen
    /// then leaves itself inactive until shown).</summary>
    public static T MakeScreen<T>(params string[] buttonFields) where T : MonoBehaviour => MakeScreen<T>(null, buttonFields);

    public static T MakeScreen<T>(Action<T> setup, params string[] buttonFields) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var screen = go.AddComponent<T>();
        foreach (var field in buttonFields)
            screen.Set(field, screen.Child<AnimatedButton>(field));
        setup?.Invoke(screen);
        go.SetActive(true);
        return screen;
    }

    /// <summary>A finger pressing and lifting on the button, as the event system reports it.</summary>
    public static void Tap(this Component button)
    {
        var mediator = button.GetComponent<AnimatedButtonMediator>();
        mediator.OnPointerDown(null);
        mediator.OnPointerUp(null);
    }

    public static void ClearAnimating()
    {
        foreach (var f in typeof(AnimatedWidget).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            (f.GetValue(null) as IList)?.Clear();
    }
}
