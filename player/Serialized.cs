using System;
using System.Reflection;

/// <summary>Serialized fields by name, as a scene or prefab file sets them: used by the player's
/// scenes and by the tests.</summary>
public static class Serialized
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	/// <summary>Sets a field (or auto-property) of the object or its base classes, by name; given a
	/// Type, a static field of that type.</summary>
	public static T Set<T>(this T o, string name, object value)
	{
		if (o is Type type)
		{
			type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
			return o;
		}
		for (var t = o.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(name, Members) ?? t.GetField("<" + name + ">k__BackingField", Members);
			if (f != null) { f.SetValue(o, value); return o; }
		}
		throw new MissingFieldException(o.GetType().Name, name);
	}

	public static object Get(this object o, string name)
	{
		for (var t = o.GetType(); t != null; t = t.BaseType)
			if (t.GetField(name, Members) is FieldInfo f) return f.GetValue(o);
		throw new MissingFieldException(o.GetType().Name, name);
	}
}
