// Stand-in for the maker's framework (ACL.Sys): enum helpers.
namespace ACL.Sys;

public static class EnumExtensions
{
	/// <summary>All values of the enum of <paramref name="_"/> except its default (the "none" value).</summary>
	public static IEnumerable<T> GetValuesWithoutDefault<T>(this T _) where T : struct, Enum => Enum.GetValues<T>().Where(v => !v.Equals(default(T)));

	/// <summary>The given values except the default (the "none" value); none when there are none.</summary>
	public static IEnumerable<T> GetValuesWithoutDefault<T>(this IEnumerable<T>? values) where T : struct, Enum => (values ?? []).Where(v => !v.Equals(default(T)));
}
