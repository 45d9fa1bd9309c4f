using System;
using System.Collections.Generic;
using System.Linq;

namespace MainApp;

/// <summary>The values of an enum other than its default ("None"): all of them, or those of a given list.</summary>
public static class EnumValueExtensions
{
	/// <summary>
	/// The receiver only fixes T; its value is ignored.
	/// </summary>
	public static IEnumerable<T> GetValuesWithoutDefault<T>(this T _) where T : struct, Enum
		=> Enum.GetValues<T>().Where(v => !v.Equals(default(T)));

	/// <summary>
	/// Null yields an empty sequence; duplicates appear once.
	/// </summary>
	public static IEnumerable<T> GetValuesWithoutDefault<T>(this IEnumerable<T>? values) where T : struct, Enum
		=> (values ?? []).Where(v => !v.Equals(default(T))).Distinct();
}
