// Stand-in for the maker's UI framework (ACL.NUI): icons a session offers to its page.
namespace ACL.NUI;

public record SVGIcon(string Name, string Svg)
{
	/// <summary>The icons that the static <see cref="SVGIcon"/> members of <typeparamref name="T"/> hold.</summary>
	public static IEnumerable<SVGIcon> GetIconsOf<T>() =>
		typeof(T).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
			.Where(f => f.FieldType == typeof(SVGIcon)).Select(f => (SVGIcon?)f.GetValue(null)).Where(i => i != null)!;
}
