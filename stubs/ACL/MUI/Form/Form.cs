// Stand-in for the maker's UI framework (ACL.MUI.Form): forms that edit an entry through fields.
using System.Collections;
using System.Reflection;
using ACL.Sys;
using ACL.UI.React;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ACL.MUI.Form;

/// <summary>A part of a form: a field, a form or a list of them.</summary>
public interface IFormPart
{
	bool HasChanged { get; }
	bool HasErrors { get; }
	IEnumerable<string> Errors { get; }
	int NumberOfChanges { get; }
	void Reset();
}

/// <summary>The texts a form names by <c>T</c>: the call <c>T(english, german)</c> here; the property <c>T</c> in <see cref="Form"/> hides it except in calls, so <c>T.Save</c> reaches <see cref="MUI.T"/>.</summary>
public abstract class FormTexts
{
	protected static InternationalString T(string english, string? german = null, params string?[] more) => InternationalString.T(english, german, more);
}

/// <summary>A form: its fields are found among its members; <see cref="RegisterForms"/> adds others.</summary>
public abstract class Form : FormTexts, IFormPart
{
	protected static MUI.T T => MUI.T.Instance;
	readonly List<IFormPart> Registered = new();
	readonly HashSet<BaseEditField> Hooked = new(ReferenceEqualityComparer.Instance);
	readonly bool InitialHideErrors;
	readonly Action? OnChange;
	/// <summary>Every field shows its error from the start, not only once changed.</summary>
	protected bool SendFeedbackEvery { get; }
	protected bool AutoValidate { get; }
	/// <summary>The form's checks stay silent until the user applies the form (<see cref="ApplyForm"/>).</summary>
	protected bool HideErrors { get; set; }
	/// <summary>The form's errors do not count (<see cref="HasErrors"/> stays false).</summary>
	protected bool DoNotCheck { get; }

	/// <summary><paramref name="onChange"/> is called whenever a field of the form takes a new value.</summary>
	protected Form(bool hideErrors = false, bool autoValidate = false, Action? onChange = null, bool sendFeedbackEvery = false, bool doNotCheck = false)
	{
		HideErrors = InitialHideErrors = hideErrors;
		AutoValidate = autoValidate;
		OnChange = onChange;
		SendFeedbackEvery = sendFeedbackEvery;
		DoNotCheck = doNotCheck;
	}
	// The same under the other parameter names callers use (the trailing empty params only tell the overloads apart).
	protected Form(bool doNotCheck, params byte[] _) : this(false, false, null, false, doNotCheck) { }
	/// <summary><paramref name="setInitialErrors"/>: every field shows its error from the start.</summary>
	protected Form(bool setInitialErrors, params sbyte[] _) : this(false, false, null, setInitialErrors) { }
	/// <summary><paramref name="supportZeroValue"/>: a number field of the form may hold 0 (see <see cref="SupportZeroValue"/>).</summary>
	protected Form(bool supportZeroValue, params short[] _) : this() => SupportZeroValue = supportZeroValue;
	/// <summary>A number field of the form may hold 0.</summary>
	protected bool SupportZeroValue { get; }
	/// <summary>A form that starts in edit mode or not (<see cref="EditMode"/>).</summary>
	protected Form(bool editMode, params ushort[] _) : this() => EditMode = editMode;
	/// <summary>Whether the form was opened to edit an existing entry.</summary>
	protected bool EditMode { get; }
	/// <summary>The user acted since the form was built: what it holds now is no longer its start.</summary>
	private protected bool UserActed => UI.Manager.CurrentSession.UserActions.Value != Built;
	readonly int Built = UI.Manager.CurrentSession.UserActions.Value;

	public void RegisterForms(params IFormPart?[] parts) => Registered.AddRange(parts.Where(p => p != null)!);

	EventHandler? ChangedHandlers;
	/// <summary>Raised whenever a field of the form (a member or a registered one) takes a new value.</summary>
	public event EventHandler? Changed
	{
		add { ChangedHandlers += value; foreach (var _ in Parts) { } }
		remove => ChangedHandlers -= value;
	}
	public void RegisterForm(IFormPart? part) => RegisterForms(part);

	/// <summary>The forms whose parts are being walked on this thread: a sub-form that keeps its parent form in a member (an order's
	/// e-mail panel its order) does not count the parent as its part.</summary>
	[ThreadStatic] static HashSet<Form>? Walking;

	/// <summary>The fields, lists and forms held by this form's members (also the rows of a plain list or array) or registered with it.</summary>
	protected virtual IEnumerable<IFormPart> Parts
	{
		get
		{
			var walking = Walking ??= new(ReferenceEqualityComparer.Instance);
			var added = walking.Add(this);
			try
			{
				var seen = new HashSet<IFormPart>(ReferenceEqualityComparer.Instance);
				for (var t = GetType(); t != null && t != typeof(Form); t = t.BaseType)
					foreach (var value in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Select(f => f.GetValue(this)))
						if (value is IFormPart p && !ReferenceEquals(p, this) && !IsUnregisteredSubForm(p) && !IsUntouchedNewRow(t, p) && !(p is Form parent && walking.Contains(parent)) && seen.Add(p)) yield return Hook(p);
						else if (value is IList and IEnumerable<IFormPart> rows) // a plain list or array of rows: each row is a part
							foreach (var row in rows)
								if (!(row is Form owner && walking.Contains(owner)) && seen.Add(row)) yield return Hook(row);
				foreach (var p in Registered)
					if (!(p is Form parent && walking.Contains(parent)) && seen.Add(p)) yield return Hook(p);
			}
			finally { if (added) walking.Remove(this); }
		}
	}

	/// <summary>A form that registers parts names its sub-forms itself: its other member forms (e.g. the alternatives of which only the
	/// current one is registered) are not parts; lists of forms still are.</summary>
	bool IsUnregisteredSubForm(IFormPart p)
	{
		if (p is not Form || Registered.Count == 0 || Registered.Contains(p)) return false;
		for (var t = p.GetType(); t != null; t = t.BaseType)
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(FormList<>)) return false;
		return true;
	}

	/// <summary>A new row, a member form of the kind the form keeps a list of (it joins the list once the user fills it in), is no part while
	/// untouched: its empty values do not block the form.</summary>
	static bool IsUntouchedNewRow(Type form, IFormPart p) => p is Form && form.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
		.Any(f => typeof(IEnumerable<>).MakeGenericType(p.GetType()).IsAssignableFrom(f.FieldType)) && !p.HasChanged;

	/// <summary>Ties a field to the form: it reports its changes and shows its error at once where the form asks so.</summary>
	IFormPart Hook(IFormPart p)
	{
		if (p is BaseEditField f && Hooked.Add(f))
		{
			f.Changed += () => ChangedHandlers?.Invoke(this, EventArgs.Empty);
			if (OnChange != null) f.Changed += OnChange;
			if (SendFeedbackEvery) f.ShowFeedback = true;
		}
		return p;
	}

	public virtual bool HasChanged => Parts.Any(p => p.HasChanged);
	public virtual bool HasErrors => !DoNotCheck && Parts.Any(p => p.HasErrors);
	public virtual IEnumerable<string> Errors => DoNotCheck ? [] : Parts.SelectMany(p => p.Errors);
	public virtual int NumberOfErrors => Errors.Count();
	public virtual int NumberOfChanges => Parts.Sum(p => p.NumberOfChanges);
	public virtual void Reset() { foreach (var p in Parts) p.Reset(); HideErrors = InitialHideErrors; OnReset(); }

	/// <summary>The user applies the form: its checks speak, and every field shows its error from now on, also where it is unchanged.</summary>
	public void ApplyForm()
	{
		HideErrors = false;
		Implementation.FormParts.Apply(Parts);
	}
	/// <summary>Called after the parts are reset.</summary>
	protected virtual void OnReset() { }
}

/// <summary>A form over an entry of type <typeparamref name="T"/>.</summary>
public abstract class Form<T> : Form
{
	public T Entry { get; protected set; }

	protected Form(T entry, bool sendFeedbackEvery = false, bool autoValidate = false, Action? onChange = null) : base(false, autoValidate, onChange, sendFeedbackEvery) => Entry = entry;

	/// <summary>The entry as the fields now have it.</summary>
	protected virtual T GetCurrentEntry() => Entry;

	/// <summary>A part changed, or the entry the form would save differs in its data from the one it began with (e.g. through a plain
	/// list of sub-forms) and from the one the untouched form gave when first asked before the user acted (a new form's own defaults are no change).</summary>
	public override bool HasChanged
	{
		get
		{
			if (Entry is null) return base.HasChanged;
			if (!UserActed) Untouched ??= Data(GetCurrentEntry());
			if (base.HasChanged) return true;
			var current = GetCurrentEntry();
			if (Equals(current, Entry)) return false;
			var data = Data(current);
			return !JToken.DeepEquals(data, Data(Entry)) && !JToken.DeepEquals(data, Untouched);
		}
	}
	JToken? Untouched;

	static JToken Data(T? entry) => entry is null ? JValue.CreateNull() : JToken.FromObject(entry, JsonSerializer.Create(DataSettings));
	static readonly JsonSerializerSettings DataSettings = ACL.ES.Json.CreateSettings();
}

/// <summary>A list of forms that the user can add to and remove from.</summary>
public class FormList<T> : Form, IEnumerable<T> where T : IFormPart
{
	readonly Func<IEnumerable<T>?> GetItems;
	readonly List<T> List = new();
	/// <summary>Rows added before the list was first asked whether it changed and before the user acted (its form adds them while it is built)
	/// are its start, no change.</summary>
	bool Modified, Asked;
	public new event EventHandler? Changed;

	public FormList(Func<IEnumerable<T>?> getItems)
	{
		GetItems = getItems;
		List.AddRange(Get());
	}

	/// <summary>The forms the getter gives; a getter that reaches through a missing entry gives none.</summary>
	IEnumerable<T> Get()
	{
		try { return GetItems()?.ToArray() ?? []; }
		catch (NullReferenceException) { return []; }
	}

	public FormList() : this(() => []) { }

	public int Count => List.Count;
	public IReadOnlyList<T> Items => List;
	public T this[int index] => List[index];
	public void Add(T item) { List.Add(item); OnChanged(); }
	public void Remove(T item) { if (List.Remove(item)) OnChanged(); }
	public void Clear() { List.Clear(); OnChanged(); }
	/// <summary>Moves <paramref name="item"/> by <paramref name="by"/> places (negative: towards the start).</summary>
	public void Move(T item, int by)
	{
		var i = List.IndexOf(item);
		var j = Math.Clamp(i + by, 0, List.Count - 1);
		if (i < 0 || i == j) return;
		List.RemoveAt(i);
		List.Insert(j, item);
		OnChanged();
	}

	/// <summary>Buttons that move <paramref name="item"/> one place left/up or right/down; missing at the ends.</summary>
	public VNode RenderUpDownHorizontal(T item)
	{
		var i = List.IndexOf(item);
		return DOM.Row(i > 0 ? DOM.IconButton(DOM.IconButtonType.Left, () => Move(item, -1)) : null,
			i >= 0 && i < List.Count - 1 ? DOM.IconButton(DOM.IconButtonType.Right, () => Move(item, 1)) : null);
	}

	void OnChanged() { Modified |= Asked || UserActed; Changed?.Invoke(this, EventArgs.Empty); }

	protected override IEnumerable<IFormPart> Parts => List.Cast<IFormPart>();
	public override bool HasChanged { get { Asked = true; return Modified || List.Any(i => i.HasChanged); } }
	public override bool HasErrors => List.Any(i => i.HasErrors);
	public override IEnumerable<string> Errors => List.SelectMany(i => i.Errors);
	public override int NumberOfChanges => (Modified ? 1 : 0) + List.Sum(i => i.NumberOfChanges);

	public override void Reset()
	{
		List.Clear();
		List.AddRange(Get());
		Modified = false;
	}

	public IEnumerator<T> GetEnumerator() => List.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
}

/// <summary>A list of fields that the user can add to and remove from.</summary>
public class EditFieldList<T>(Func<IEnumerable<T>?> getItems) : FormList<T>(getItems) where T : IFormPart;

/// <summary>A check of the whole form: wrong while <c>check</c> says so; or a marker that the form changed while <c>hasChanged</c> says so.</summary>
public class FormStateChecker : BaseEditField
{
	readonly Func<ErroneousState>? Check;
	readonly Func<bool>? ChangedCheck;
	public FormStateChecker(Func<ErroneousState> check) => Check = check;
	public FormStateChecker(Func<bool> hasChanged) => ChangedCheck = hasChanged;
	public override bool HasChanged => ChangedCheck?.Invoke() == true;
	public override bool IsErroneous => Check?.Invoke().IsErroneous == true;
	public override string? ErrorText => Check?.Invoke() is { IsErroneous: true } s ? s.ErrorText : null;
	public override void Reset() { }
}
