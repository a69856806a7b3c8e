/*
 * Clone copies recursively and keeps a map from each reached object to its copy. The map is keyed
 * by identity, so objects whose Equals says they match are still copied apart. Primitives, enums
 * and strings are returned as they are. The copy is put into the map before its fields or elements
 * are copied, so a cycle ends at the copy already made.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

// Deep copy of an object graph: every field of every object reached is copied, shared references stay shared
public static class ObjectCopier
{
	public static T Clone<T>(T source)
	{
		return (T)Copy(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
	}

	private static object Copy(object source, Dictionary<object, object> copies)
	{
		if (source == null)
		{
			return null;
		}

		Type type = source.GetType();
		if (type.IsPrimitive || type.IsEnum || type == typeof(string))
		{
			return source;
		}

		object copy;
		if (copies.TryGetValue(source, out copy))
		{
			return copy;
		}

		if (type.IsArray)
		{
			Array sourceArray = (Array)source;
			Array copyArray = (Array)sourceArray.Clone();
			copies[source] = copyArray;
			for (int i = 0; i < sourceArray.Length; i++)
			{
				copyArray.SetValue(Copy(sourceArray.GetValue(i), copies), i);
			}
			return copyArray;
		}

		// GetUninitializedObject runs no constructor, so the copy holds only the field values set
		// below.
		copy = RuntimeHelpers.GetUninitializedObject(type);
		// Boxed value types are not put into the map, so each occurrence gets its own copy.
		if (!type.IsValueType)
		{
			copies[source] = copy;
		}

		for (Type t = type; t != null; t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				field.SetValue(copy, Copy(field.GetValue(source), copies));
			}
		}
		return copy;
	}
}
