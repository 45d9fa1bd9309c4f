// Stand-in for the maker's UI framework (ACL.MUI.Form): a field that edits one value.
using System.Globalization;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Form;

public class ValueChangedEventArgs<T>(T newValue) : EventArgs
{
	public T NewValue { get; } = newValue;
}

public delegate void ValueChangedEventHandler<T>(BaseEditField<T> sender, ValueChangedEventArgs<T> e);

/// <summary>Any field of a form: whether it changed, whether it is wrong, and going back to its start.</summary>
public abstract class BaseEditField : IFormPart
{
	public abstract bool HasChanged { get; }
	public abstract bool IsErroneous { get; }
	public abstract string? ErrorText { get; }
	public abstract void Reset();
	public virtual bool HasErrors => IsErroneous;
	public IEnumerable<string> Errors => IsErroneous ? [ErrorText ?? MUI.T.InvalidValue] : [];
	public int NumberOfChanges => HasChanged ? 1 : 0;
	/// <summary>Set when the user typed into the field or the form was applied: the field then shows its error even if unchanged.</summary>
	public bool ShowFeedback { get; set; }
	protected bool ShowsError => IsErroneous && (ShowFeedback || HasChanged);
	/// <summary>Raised when the field takes a new value.</summary>
	public event Action? Changed;
	protected void OnChanged() => Changed?.Invoke();
}

/// <summary>A field over a value of type <typeparamref name="T"/>.</summary>
public abstract class BaseEditField<T> : BaseEditField
{
	public event ValueChangedEventHandler<T>? ValueChanged;
	protected void OnValueChanged(T value) { ValueChanged?.Invoke(this, new(value)); OnChanged(); }
	public abstract T Value { get; set; }
}

/// <summary>
/// A field over a value: <c>getter</c> gives the value to start from, <c>parser</c> reads the user's text,
/// <c>validator</c> tells whether a value is wrong.
/// </summary>
public class EditField<T> : BaseEditField<T>
{
	readonly Func<T> Getter;
	readonly Func<string, T>? Parser;
	readonly Func<T, ErroneousState>? Validator;
	T value;
	protected string? Text;
	string? ParseError;

	public EditField(Func<T> getter, Func<string, T>? parser = null, Func<T, ErroneousState>? validator = null)
	{
		Getter = getter ?? (() => default!);
		Parser = parser;
		Validator = validator;
		value = SafeGet();
	}
	public EditField(Func<T> getter, Func<T, ErroneousState>? validator) : this(getter, null, validator) { }
	/// <summary>A field that starts from a fixed value.</summary>
	public EditField(T initialValue, Func<T, ErroneousState>? validator = null) : this(() => initialValue, null, validator) { }
	public EditField() : this(() => default!) { }
	// The same under the other parameter names callers use (the trailing empty params only tell the overloads apart).
	public EditField(Func<T> getInitialValue, Func<string, T>? convertToValue = null, Func<T, ErroneousState>? validator = null, params byte[] _) : this(getInitialValue, convertToValue, validator) { }
	public EditField(Func<T> getter, Func<string, T>? setter = null, Func<T, ErroneousState>? validator = null, params sbyte[] _) : this(getter, setter, validator) { }
	public EditField(Func<T> getter, Func<string, T>? fromString = null, Func<T, ErroneousState>? validator = null, params short[] _) : this(getter, fromString, validator) { }
	public EditField(Func<T> getter, Func<string, T>? parser = null, Func<T, ErroneousState>? checker = null, params ushort[] _) : this(getter, parser, checker) { }
	public EditField(Func<T> getter, Func<string, T>? parser = null, Func<T, ErroneousState>? errorState = null, params int[] _) : this(getter, parser, errorState) { }
	public EditField(Func<T> getter, Func<string, T>? parser = null, Func<T, ErroneousState>? erroneousStateFunc = null, params uint[] _) : this(getter, parser, erroneousStateFunc) { }
	public EditField(Func<T> getter, Func<string, T>? parser = null, Func<T, ErroneousState>? v = null, params long[] _) : this(getter, parser, v) { }
	public EditField(Func<T> getter, Func<string, T>? parser = null, Func<T, ErroneousState>? Validator = null, params ulong[] _) : this(getter, parser, Validator) { }
	public EditField(Func<T> getter, Func<string, T>? parser = null, Func<T, ErroneousState>? validationRule = null, params char[] _) : this(getter, parser, validationRule) { }

	T SafeGet()
	{
		try { return Getter(); }
		catch (NullReferenceException) { return default!; }
	}

	public T OriginalValue => SafeGet();

	public override T Value
	{
		get => value;
		set
		{
			ParseError = null;
			Text = null;
			if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
			this.value = value;
			OnValueChanged(value);
		}
	}

	/// <summary>Takes the user's text: parsed into the value, or kept with a parse error; from now on the field shows its error.</summary>
	public void SetText(string text)
	{
		ShowFeedback = true;
		try
		{
			Value = Parse(text);
		}
		catch (Exception e) when (e is FormatException or OverflowException or ArgumentException or InvalidCastException)
		{
			Text = text;
			ParseError = MUI.T.InvalidValue;
		}
	}

	protected virtual T Parse(string text)
	{
		if (Parser != null) return Parser(text);
		var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
		if (text == "" && (Nullable.GetUnderlyingType(typeof(T)) != null || !type.IsValueType)) return default!;
		if (type == typeof(string)) return (T)(object)text;
		if (type.IsEnum) return (T)Enum.Parse(type, text);
		if (type == typeof(Guid)) return (T)(object)Guid.Parse(text);
		return (T)Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
	}

	public virtual string Format(T v) => v switch
	{
		null => "",
		IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
		_ => v.ToString() ?? ""
	};

	/// <summary>The text the input shows: what the user typed if it did not parse, else the value.</summary>
	public string DisplayText => Text ?? Format(value);

	public ErroneousState State => ParseError != null ? new(true, ParseError) : Validator?.Invoke(value) ?? ErroneousState.False;
	public override bool IsErroneous => State.IsErroneous;
	public override string? ErrorText => State.IsErroneous ? State.ErrorText : null;
	public override bool HasChanged => ParseError != null || !EqualityComparer<T>.Default.Equals(value, OriginalValue);

	public override void Reset()
	{
		ShowFeedback = false;
		ParseError = null;
		Text = null;
		Value = SafeGet();
	}

	/// <summary>The field with its label (and style): a text input, a select for enums; <paramref name="format"/> formats the value.</summary>
	public virtual VNode Render(string? label = null, Style? style = null, string? format = null, Style? inputStyle = null) =>
		Labeled(label, RenderInput(format).WithStyle(inputStyle)).WithStyle(style);

	protected virtual VNode RenderInput(string? format = null)
	{
		var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
		if (type.IsEnum && Parser == null)
		{
			var select = Element("select", Enum.GetValues(type).Cast<object>().Select(v =>
			{
				var option = Element("option", v.ToString()).WithAttribute("value", v.ToString());
				return Equals(v, value) ? option.WithAttribute("selected") : option;
			}));
			select.Change = SetText;
			return select;
		}
		return Input(Text ?? (format != null && value is IFormattable f ? f.ToString(format, CultureInfo.CurrentCulture) : Format(value)), SetText);
	}

	/// <summary>A multi-line input; <paramref name="size"/> (Small, Normal, Large…) gives its height.</summary>
	public VNode RenderTextArea(string? label = null, Style? style = null, Enum? size = null)
	{
		var area = Element("textarea", DisplayText).WithAttribute("rows", size?.ToString() switch { "Small" => "2", "Large" => "10", "Normal" => "5", _ => "4" });
		area.Change = SetText;
		return Labeled(label, area).WithStyle(style);
	}

	/// <summary>The field, and under it the value it started from once the user changed it.</summary>
	public VNode RenderWithOldValue(string? label = null, Style? style = null) => Div(style, Render(label),
		HasChanged ? Text($"{MUI.T.Tr("Before", "Vorher")}: {Format(OriginalValue)}", BasicStyles.Label) : null);

	protected VNode Labeled(string? label, VNode input) => Div(BasicStyles.Field,
		string.IsNullOrEmpty(label) ? null : Text(label, BasicStyles.Label),
		input,
		ShowsError ? Text(ErrorText, BasicStyles.ErrorText) : null);
}
