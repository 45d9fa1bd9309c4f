// Stand-in for the maker's UI framework (ACL.MUI.Form): fields over ACL.Units and ACL.Sys types, and the language picker.
using System.Globalization;
using ACL.MUI.Form.Base;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using static ACL.MUI.DOM;

namespace ACL.MUI.Form;

public class AltitudeEditField : UnitEditField<Altitude, AltitudeUnit>
{
	public AltitudeEditField(Func<Altitude> getter, AltitudeUnit? unit = null, Func<Altitude, ErroneousState>? validator = null) : base(getter, unit, null, validator) { }
	public AltitudeEditField(Altitude initialValue, Func<Altitude, ErroneousState>? validator = null) : this(() => initialValue, null, validator) { }
	protected override AltitudeUnit UnitOf(Altitude value) => value.Unit;
	protected override decimal NumberIn(Altitude value, AltitudeUnit unit) => value.ConvertUnit(unit).Value;
	protected override Altitude Create(decimal number, AltitudeUnit unit) => new(number, unit);
}

public class WeightEditField : UnitEditField<Weight, WeightUnit>
{
	public WeightEditField(Func<Weight> getter, WeightUnit? unit = null, Func<Weight, ErroneousState>? validator = null) : base(getter, unit, null, validator) { }
	public WeightEditField(Weight initialValue, Option? option, Func<Weight, ErroneousState>? validator = null) : base(() => initialValue, null, option, validator) { }
	protected override WeightUnit UnitOf(Weight value) => value.Unit;
	protected override decimal NumberIn(Weight value, WeightUnit unit) => value.ConvertUnit(unit).Value;
	protected override Weight Create(decimal number, WeightUnit unit) => new(number, unit);
	/// <summary>The same under the parameter names some callers use (the trailing empty params only tell the overloads apart).</summary>
	public VNode Render(string? _, Style? Class, params byte[] __) => base.Render(_, Class);
}

public class HeightEditField : UnitEditField<Height, HeightUnit>
{
	public HeightEditField(Func<Height> getter, HeightUnit? unit = null, Func<Height, ErroneousState>? validator = null) : base(getter, unit, null, validator) { }
	protected override HeightUnit UnitOf(Height value) => value.Unit;
	protected override decimal NumberIn(Height value, HeightUnit unit) => value.ConvertUnit(unit).Value;
	protected override Height Create(decimal number, HeightUnit unit) => new(number, unit);
}

/// <summary>A local date and time (an HTML datetime-local input).</summary>
public class LocalDateTimeEditField(Func<LocalDateTime> getter, Func<LocalDateTime, ErroneousState>? validator = null) : EditField<LocalDateTime>(getter, null, validator)
{
	protected override LocalDateTime Parse(string text)
	{
		var t = DateTime.Parse(text, CultureInfo.InvariantCulture);
		return new(DateOnly.FromDateTime(t), TimeOnly.FromDateTime(t));
	}
	public override string Format(LocalDateTime v) => v.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "T" + v.Time.ToString("HH:mm", CultureInfo.InvariantCulture);
	protected override VNode RenderInput(string? format = null) => Input(DisplayText, SetText, "datetime-local");
}

/// <summary>Picks the language in which the <see cref="LocalizableStringEditField"/>s that share it are edited.</summary>
/// <summary>Without a list it offers every known language.</summary>
public class LanguagePicker(IEnumerable<Languages>? languages = null)
{
	readonly Languages[] Languages = (languages ?? Enum.GetValues<Languages>().Where(l => l != Sys.Languages.None)).Distinct().DefaultIfEmpty(Local.DefaultLanguage).ToArray();
	Languages value = (languages ?? Enum.GetValues<Languages>().Where(l => l != Sys.Languages.None)).DefaultIfEmpty(Local.DefaultLanguage).First();
	public Action<Languages>? OnLanguageChange { get; set; }
	public IReadOnlyList<Languages> Offered => Languages;

	public Languages Value
	{
		get => value;
		set { if (this.value == value) return; this.value = value; OnLanguageChange?.Invoke(value); }
	}

	/// <summary>One button per language; the picked one is marked.</summary>
	public VNode Render() => Row(Languages.Select(l =>
		Button(l.Code()?.ToUpperInvariant() ?? l.ToString(), l == value ? ButtonType.Primary : ButtonType.Secondary, () => Value = l)));
}

/// <summary>A text in several languages: the input edits it in the language its <see cref="LanguagePicker"/> shows.</summary>
public class LocalizableStringEditField : EditField<LocalizableString>
{
	readonly LanguagePicker Picker;

	/// <summary><paramref name="validator"/> checks the text shown in each of the picker's languages (a language without its own text shows the fallback text).</summary>
	public LocalizableStringEditField(Func<LocalizableString> getter, LanguagePicker language, Func<string?, ErroneousState>? validator = null)
		: base(getter, null, validator == null ? null : v => language.Offered.Select(l => validator(v?.GetText(l))).FirstOrDefault(s => s.IsErroneous) ?? ErroneousState.False) => Picker = language;

	protected override LocalizableString Parse(string text) => Value.SetValue(Picker.Value, text);
	public override string Format(LocalizableString v) => v?.GetValue(Picker.Value) ?? "";
}
