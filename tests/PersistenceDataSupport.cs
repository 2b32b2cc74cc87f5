using System;
using System.Reflection;

/// <summary>Sets a serialized field, or a property with a private setter, as a prefab or asset would.</summary>
static class PersistenceDataSupport
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static T With<T>(this T target, string name, object value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, Members | BindingFlags.DeclaredOnly);
            if (field != null) { field.SetValue(target, value); return target; }
            var property = type.GetProperty(name, Members | BindingFlags.DeclaredOnly);
            if (property != null && property.SetMethod != null) { property.SetValue(target, value); return target; }
        }
        throw new MissingMemberException(target.GetType().Name, name);
    }
}
