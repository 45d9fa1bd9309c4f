// Stand-in for the maker's UI framework (ACL.MUI.Form): fields for booleans, dates, times, durations, prices and colours.
using System.Globalization;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Form;

/// <summary>A check box field.</summary>
public class BoolEditField : EditField<bool>
{
	readonly string? Id, Name;
	readonly Func<string, string>? FormatLabel;
	readonly Func<bool>? IsDisabled;

	public BoolEditField(Func<bool> getInitialValue, Func<bool, ErroneousState>? validator = null) : base(getInitialValue, null, validator) { }
	public BoolEditField(bool initialValue) : base(initialValue) { }
	/// <summary>A check box with an element id and name, a label formatter and a condition that disables it.</summary>
	public BoolEditField(bool initialValue, string? id, string? name, Func<string, string>? formatLabel = null, Func<bool>? isDisabled = null) : base(initialValue) =>
		(Id, Name, FormatLabel, IsDisabled) = (id, name, formatLabel, isDisabled);

	/// <summary>The check box with its label; <paramref name="labelStyle"/> styles the label text.</summary>
	public VNode Render(string? label = null, Style? style = null, Style? labelStyle = null)
	{
		var disabled = IsDisabled?.Invoke() == true;
		var box = CheckBox(Value, disabled ? null : v => { ShowFeedback = true; Value = v; });
		var input = box.Tag == "input" ? box : box.Children[0];
		if (Id != null) input.WithAttribute("id", Id);
		if (Name != null) input.WithAttribute("name", Name);
		if (disabled) input.WithAttribute("disabled");
		var text = label == null ? null : FormatLabel?.Invoke(label) ?? label;
		return Div(BasicStyles.Field, style,
			string.IsNullOrEmpty(text) ? box : Element("label", box, " ", Text(text, labelStyle)),
			ShowsError ? Text(ErrorText, BasicStyles.ErrorText) : null);
	}
	public override VNode Render(string? label, Style? style, string? format, Style? inputStyle) => Render(label, style, inputStyle);
}

/// <summary>A date field (an HTML date input, ISO text).</summary>
public class DateEditField : EditField<DateOnly>
{
	public DateEditField(Func<DateOnly> getter, Func<DateOnly, ErroneousState>? validator = null) : base(getter, null, validator) { }
	protected override DateOnly Parse(string text) =>
		DateOnly.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateOnly.Parse(text, CultureInfo.CurrentCulture);
	public override string Format(DateOnly v) => v.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	protected override VNode RenderInput(string? format = null) => Input(DisplayText, SetText, "date");
}

/// <summary>A time of day field (an HTML time input); as a duration it is shown as h:mm text.</summary>
public class TimeEditField : EditField<TimeOnly>
{
	bool IsTimeSpan;
	public TimeEditField(Func<TimeOnly> getter, Func<TimeOnly, ErroneousState>? validator = null) : base(getter, null, validator) { }
	public TimeEditField(TimeOnly initialValue, bool isTimeSpan, Func<TimeOnly, ErroneousState>? validator = null) : base(initialValue, validator) => IsTimeSpan = isTimeSpan;
	protected override TimeOnly Parse(string text) => TimeOnly.Parse(text, CultureInfo.InvariantCulture);
	public override string Format(TimeOnly v) => v.ToString("HH:mm", CultureInfo.InvariantCulture);
	protected override VNode RenderInput(string? format = null) => IsTimeSpan ? Input(DisplayText, SetText) : Input(DisplayText, SetText, "time");

	public VNode Render(string? label = null, Style? style = null, string? format = null, Style? inputStyle = null, bool isTimeSpan = false)
	{
		IsTimeSpan |= isTimeSpan;
		return base.Render(label, style, format, inputStyle);
	}
}

/// <summary>A duration field; typed as h:mm, as minutes alone, or as d.hh:mm.</summary>
public class TimeSpanEditField : EditField<TimeSpan>
{
	TimeDisplayModes Mode;
	public TimeSpanEditField(Func<TimeSpan> getter, Func<TimeSpan, ErroneousState>? validator = null) : base(getter, null, validator) { }

	protected override TimeSpan Parse(string text)
	{
		text = text.Trim();
		var negative = text.StartsWith('-');
		if (int.TryParse(text, out var n)) return Mode == TimeDisplayModes.Minutes || Mode == TimeDisplayModes.MinutesFirst || text.Length > 0 ? TimeSpan.FromMinutes(n) : default;
		var span = TimeSpan.Parse(text.TrimStart('-'), CultureInfo.InvariantCulture);
		return negative ? -span : span;
	}

	public override string Format(TimeSpan v) => Format(v, Mode);

	/// <summary>The duration as the mode shows it: minutes, h:mm, or days, hours and minutes.</summary>
	public static string Format(TimeSpan v, TimeDisplayModes mode)
	{
		var sign = v < TimeSpan.Zero ? "-" : "";
		v = v.Duration();
		return mode switch
		{
			TimeDisplayModes.Minutes => sign + (int)v.TotalMinutes,
			TimeDisplayModes.RelativeDaysHoursMinutes => sign + string.Join(" ", new[] { (v.Days, "d"), (v.Hours, "h"), (v.Minutes, "min") }
				.Where(p => p.Item1 != 0).Select(p => $"{p.Item1} {p.Item2}").DefaultIfEmpty("0 min")),
			TimeDisplayModes.ExactDuration when v.Seconds != 0 => sign + $"{(int)v.TotalHours}:{v.Minutes:00}:{v.Seconds:00}",
			_ => sign + $"{(int)v.TotalHours}:{v.Minutes:00}"
		};
	}

	public VNode Render(string? label = null, Style? style = null, string? format = null, Style? inputStyle = null, TimeDisplayModes timeDisplayMode = default)
	{
		Mode = timeDisplayMode;
		return base.Render(label, style, format, inputStyle);
	}
	public VNode Render(string? label, TimeDisplayModes timeDisplay) => Render(label, null, null, null, timeDisplay);

	/// <summary>The input and, beside it, the duration in words.</summary>
	public VNode RenderFormattedTimeSpan(string? label = null, Style? style = null, string? format = null, Style? inputStyle = null, TimeDisplayModes mode = TimeDisplayModes.RelativeDaysHoursMinutes) =>
		Row(style, Render(label, null, format, inputStyle, Mode), Text(Format(Value, mode), BasicStyles.Label));
}

/// <summary>An amount of money, rounded by its parser.</summary>
public class PriceEditField : EditField<decimal>
{
	public PriceEditField(Func<decimal> getter, Func<string, decimal>? parser = null, Func<decimal, ErroneousState>? validator = null) : base(getter, parser, validator) { }
	public override string Format(decimal v) => v.ToString("0.00", CultureInfo.CurrentCulture);
	protected override VNode RenderInput(string? format = null) => base.RenderInput(format).WithAttribute("inputmode", "decimal");
}

/// <summary>A colour as CSS text (e.g. #ff0000), with a colour picker.</summary>
public class ColorEditField : EditField<string>
{
	public ColorEditField(Func<string> getter, Func<string, ErroneousState>? validator = null) : base(getter, s => s.Trim(), validator) { }
	protected override VNode RenderInput(string? format = null) => Row(Input(DisplayText, SetText), Input(Value is { Length: 7 } v && v[0] == '#' ? v : "#000000", SetText, "color"));
}
