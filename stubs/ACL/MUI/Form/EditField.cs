// Stand-in for the maker's UI framework (ACL.MUI.Form): a field that edits one value.
using System.Globalization;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Form;

public class ValueChangedEventArgs<T>(T oldValue, T newValue) : EventArgs
{
	public T OldValue { get; } = oldValue;
	public T NewValue { get; } = newValue;
}

/// <summary>
/// A field over a value: <paramref name="getter"/> gives the value to start from, <paramref name="parser"/> reads the user's text,
/// <paramref name="validator"/> tells whether a value is wrong.
/// </summary>
public class EditField<T> : IFormPart
{
	readonly Func<T> Getter;
	readonly Func<string, T>? Parser;
	readonly Func<T, ErroneousState>? Validator;
	T value;
	string? Text;
	string? ParseError;

	public event EventHandler<ValueChangedEventArgs<T>>? ValueChanged;

	public EditField(Func<T> getter, Func<string, T>? parser = null, Func<T, ErroneousState>? validator = null)
	{
		Getter = getter;
		Parser = parser;
		Validator = validator;
		value = SafeGet();
	}

	T SafeGet()
	{
		try { return Getter(); }
		catch (NullReferenceException) { return default!; }
	}

	public T OriginalValue => SafeGet();

	public T Value
	{
		get => value;
		set
		{
			ParseError = null;
			Text = null;
			if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
			var old = this.value;
			this.value = value;
			ValueChanged?.Invoke(this, new(old, value));
		}
	}

	/// <summary>Takes the user's text: parsed into the value, or kept with a parse error.</summary>
	public void SetText(string text)
	{
		try
		{
			Value = Parse(text);
		}
		catch (Exception e) when (e is FormatException or OverflowException or ArgumentException)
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
		return (T)Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
	}

	public virtual string Format(T v) => v switch
	{
		null => "",
		IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
		_ => v.ToString() ?? ""
	};

	public ErroneousState State => ParseError != null ? new(true, ParseError) : Validator?.Invoke(value) ?? ErroneousState.False;
	public bool IsErroneous => State.IsErroneous;
	public string? ErrorText => State.IsErroneous ? State.ErrorText : null;
	public bool HasChanged => ParseError != null || !EqualityComparer<T>.Default.Equals(value, OriginalValue);
	public bool HasErrors => IsErroneous;
	public IEnumerable<string> Errors => IsErroneous ? [ErrorText ?? MUI.T.InvalidValue] : [];
	public int NumberOfChanges => HasChanged ? 1 : 0;

	public void Reset()
	{
		ParseError = null;
		Text = null;
		Value = SafeGet();
	}

	/// <summary>The field with its label: a text input, a select for enums.</summary>
	public virtual VNode Render(string? label = null) => Labeled(label, RenderInput());

	protected virtual VNode RenderInput()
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
		return Input(Text ?? Format(value), SetText);
	}

	public VNode RenderTextArea(string? label = null)
	{
		var area = Element("textarea", Text ?? Format(value));
		area.Change = SetText;
		return Labeled(label, area);
	}

	protected VNode Labeled(string? label, VNode input) => Div(BasicStyles.Field,
		label == null ? null : Text(label, BasicStyles.Label),
		input,
		IsErroneous ? Text(ErrorText, BasicStyles.ErrorText) : null);
}

/// <summary>A check box field.</summary>
public class BoolEditField(Func<bool> getter) : EditField<bool>(getter)
{
	public override VNode Render(string? label = null) => Div(BasicStyles.Field, CheckBox(Value, v => Value = v, label));
}
