/*
 * Extension returning a type's custom attributes of type T, optionally including inherited ones,
 * copied into a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Reflection.Extensions
{
	internal static class TypeAttributeExtensions
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IEnumerable<T> GetAttributesOfType<T>(this Type type, bool inherit) where T : Attribute
		{
			return new List<T>(Enumerable.Cast<T>(type.GetCustomAttributes(typeof(T), inherit)));
		}
	}
}
