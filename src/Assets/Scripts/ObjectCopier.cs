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
		if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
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
			if (!type.GetElementType().IsPrimitive)
			{
				int[] index = new int[sourceArray.Rank];
				CopyArray(sourceArray, copyArray, 0, index, copies);
			}
			return copyArray;
		}

		copy = RuntimeHelpers.GetUninitializedObject(type);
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

	private static void CopyArray(Array source, Array copy, int dimension, int[] index, Dictionary<object, object> copies)
	{
		for (int i = source.GetLowerBound(dimension); i <= source.GetUpperBound(dimension); i++)
		{
			index[dimension] = i;
			if (dimension < source.Rank - 1)
			{
				CopyArray(source, copy, dimension + 1, index, copies);
			}
			else
			{
				copy.SetValue(Copy(source.GetValue(index), copies), index);
			}
		}
	}
}
