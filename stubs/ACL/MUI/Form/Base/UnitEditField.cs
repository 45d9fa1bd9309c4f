// Stand-in for the maker's UI framework (ACL.MUI.Form.Base): a field over a quantity with a unit.
using System.Globalization;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Form.Base;

/// <summary>The number is typed in <see cref="DisplayUnit"/>, which the user picks beside it.</summary>
public abstract class UnitEditField<TValue, TUnit> : EditField<TValue> where TUnit : struct, Enum
{
	/// <summary>The input's step and the decimals shown.</summary>
	public record Option(double Step, int Decimals);

	readonly Option Options;
	public EditField<TUnit> DisplayUnit { get; }

	protected UnitEditField(Func<TValue> getter, TUnit? unit, Option? option, Func<TValue, ErroneousState>? validator) : base(getter, null, validator)
	{
		Options = option ?? new(1, 2);
		DisplayUnit = new(unit ?? UnitOf(Value));
	}

	protected abstract TUnit UnitOf(TValue value);
	protected abstract decimal NumberIn(TValue value, TUnit unit);
	protected abstract TValue Create(decimal number, TUnit unit);

	protected override TValue Parse(string text) => Create(decimal.Parse(text, CultureInfo.CurrentCulture), DisplayUnit.Value);
	public override string Format(TValue v) => NumberIn(v, DisplayUnit.Value).ToString("0." + new string('#', Options.Decimals), CultureInfo.CurrentCulture);
	protected override VNode RenderInput(string? format = null) =>
		Input(DisplayText, SetText, "number").WithAttribute("step", Options.Step.ToString(CultureInfo.InvariantCulture));

	/// <summary>The number with a select for the unit.</summary>
	public override VNode Render(string? label = null, Style? style = null, string? format = null, Style? inputStyle = null)
	{
		var select = Element("select", Enum.GetValues<TUnit>().Distinct().Select(u =>
		{
			var option = Element("option", u.ToString()).WithAttribute("value", u.ToString());
			return EqualityComparer<TUnit>.Default.Equals(u, DisplayUnit.Value) ? option.WithAttribute("selected") : option;
		}));
		select.Change = DisplayUnit.SetText;
		return Labeled(label, Row(RenderInput(format).WithStyle(inputStyle), select)).WithStyle(style);
	}

	/// <summary>The number alone, the unit named beside it.</summary>
	public VNode RenderWithoutUnit(string? label = null, Style? style = null) => Labeled(label, Row(RenderInput(), Text(DisplayUnit.Value.ToString()))).WithStyle(style);
}
