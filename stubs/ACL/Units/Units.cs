// Stand-in for the maker's framework (ACL.Units): weights, altitudes and body heights with their units.
namespace ACL.Units;

public enum WeightUnit { kg, lb }
public enum AltitudeUnit { Meter, Feet }
public enum HeightUnit { cm, inch }

/// <summary>The conversions between the units (each unit's size in the first unit of its kind).</summary>
public static class UnitTools
{
	internal static decimal Size(WeightUnit unit) => unit == WeightUnit.lb ? 0.45359237m : 1m;
	internal static decimal Size(AltitudeUnit unit) => unit == AltitudeUnit.Feet ? 0.3048m : 1m;
	internal static decimal Size(HeightUnit unit) => unit == HeightUnit.inch ? 2.54m : 1m;
	internal static decimal Convert(decimal value, decimal fromSize, decimal toSize) => fromSize == toSize ? value : value * fromSize / toSize;
	internal static string Format(decimal value, string? format) => value.ToString(format ?? "0.##");
}

/// <summary>A weight; compares and adds across units.</summary>
public readonly record struct Weight(decimal Value, WeightUnit Unit = WeightUnit.kg) : IComparable<Weight>
{
	public Weight ConvertUnit(WeightUnit unit) => new(UnitTools.Convert(Value, UnitTools.Size(Unit), UnitTools.Size(unit)), unit);
	/// <summary>The number in <paramref name="unit"/> (without the unit's name), formatted with <paramref name="format"/> (default "0.##").</summary>
	public string ToString(WeightUnit unit, string? format = null) => UnitTools.Format(ConvertUnit(unit).Value, format);
	public override string ToString() => UnitTools.Format(Value, null);

	public int CompareTo(Weight other) => Value.CompareTo(other.ConvertUnit(Unit).Value);
	public static bool operator <(Weight a, Weight b) => a.CompareTo(b) < 0;
	public static bool operator >(Weight a, Weight b) => a.CompareTo(b) > 0;
	public static bool operator <=(Weight a, Weight b) => a.CompareTo(b) <= 0;
	public static bool operator >=(Weight a, Weight b) => a.CompareTo(b) >= 0;
	/// <summary>The sum, in the unit of <paramref name="a"/>.</summary>
	public static Weight operator +(Weight a, Weight b) => a with { Value = a.Value + b.ConvertUnit(a.Unit).Value };
}

/// <summary>A jump altitude.</summary>
public readonly record struct Altitude(decimal Value, AltitudeUnit Unit = AltitudeUnit.Meter) : IComparable<Altitude>
{
	public Altitude ConvertUnit(AltitudeUnit unit) => new(UnitTools.Convert(Value, UnitTools.Size(Unit), UnitTools.Size(unit)), unit);
	/// <summary>The number in <paramref name="unit"/> (without the unit's name), formatted with <paramref name="format"/> (default "0.##").</summary>
	public string ToString(AltitudeUnit unit, string? format = null) => UnitTools.Format(ConvertUnit(unit).Value, format);
	public override string ToString() => UnitTools.Format(Value, null);

	public int CompareTo(Altitude other) => Value.CompareTo(other.ConvertUnit(Unit).Value);
	public static bool operator <(Altitude a, Altitude b) => a.CompareTo(b) < 0;
	public static bool operator >(Altitude a, Altitude b) => a.CompareTo(b) > 0;
	public static bool operator <=(Altitude a, Altitude b) => a.CompareTo(b) <= 0;
	public static bool operator >=(Altitude a, Altitude b) => a.CompareTo(b) >= 0;
}

/// <summary>A person's body height.</summary>
public readonly record struct Height(decimal Value, HeightUnit Unit = HeightUnit.cm)
{
	public Height ConvertUnit(HeightUnit unit) => new(UnitTools.Convert(Value, UnitTools.Size(Unit), UnitTools.Size(unit)), unit);
	public string ToString(HeightUnit unit, string? format = null) => UnitTools.Format(ConvertUnit(unit).Value, format);
	public override string ToString() => UnitTools.Format(Value, null);
}
