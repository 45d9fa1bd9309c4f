// Stand-in for the maker's event-sourcing framework (ACL.ES): small helpers its callers use on values.
namespace ACL.ES;

public static class Extensions
{
	/// <summary>The value as a sequence of one.</summary>
	public static IEnumerable<T> Yield<T>(this T value)
	{
		yield return value;
	}
}
