// Stand-in for the maker's UI framework (ACL.CSS): a CSS length with arithmetic, written as CSS (e.g. 0.5rem).
using System.Globalization;

namespace ACL.CSS;

public readonly record struct Unit(decimal Value, string Suffix)
{
	public static Unit Rem(decimal value) => new(value, "rem");
	public static Unit Percent(decimal value) => new(value, "%");

	static string Same(Unit a, Unit b) => a.Suffix == b.Suffix || a.Value == 0 ? b.Suffix : b.Value == 0 ? a.Suffix : throw new InvalidOperationException($"Cannot combine {a} and {b}");
	public static Unit operator +(Unit a, Unit b) => new(a.Value + b.Value, Same(a, b));
	public static Unit operator -(Unit a, Unit b) => new(a.Value - b.Value, Same(a, b));
	public static Unit operator -(Unit a) => a with { Value = -a.Value };
	public static Unit operator *(Unit a, decimal f) => a with { Value = a.Value * f };
	public static Unit operator *(decimal f, Unit a) => a * f;
	public static Unit operator /(Unit a, decimal d) => a with { Value = a.Value / d };

	public static implicit operator string(Unit u) => u.ToString();
	public override string ToString() => Value.ToString("0.####", CultureInfo.InvariantCulture) + Suffix;
}
