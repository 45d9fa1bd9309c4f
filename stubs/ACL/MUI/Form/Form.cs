// Stand-in for the maker's UI framework (ACL.MUI.Form): forms that edit an entry through fields.
using System.Collections;
using System.Reflection;
using ACL.Sys;
using ACL.UI.React;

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
	protected bool SendFeedbackEvery { get; }
	protected bool AutoValidate { get; }

	protected Form(bool sendFeedbackEvery = false, bool autoValidate = false)
	{
		SendFeedbackEvery = sendFeedbackEvery;
		AutoValidate = autoValidate;
	}

	public void RegisterForms(params IFormPart?[] parts) => Registered.AddRange(parts.Where(p => p != null)!);

	/// <summary>The fields, lists and forms held by this form's members or registered with it.</summary>
	protected IEnumerable<IFormPart> Parts
	{
		get
		{
			var seen = new HashSet<IFormPart>(ReferenceEqualityComparer.Instance);
			for (var t = GetType(); t != null && t != typeof(Form); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.GetValue(this) is IFormPart p && !ReferenceEquals(p, this) && seen.Add(p)) yield return p;
			foreach (var p in Registered)
				if (seen.Add(p)) yield return p;
		}
	}

	public virtual bool HasChanged => Parts.Any(p => p.HasChanged);
	public virtual bool HasErrors => Parts.Any(p => p.HasErrors);
	public virtual IEnumerable<string> Errors => Parts.SelectMany(p => p.Errors);
	public virtual int NumberOfErrors => Errors.Count();
	public virtual int NumberOfChanges => Parts.Sum(p => p.NumberOfChanges);
	public virtual void Reset() { foreach (var p in Parts) p.Reset(); OnReset(); }

	/// <summary>The user applies the form: every field shows its error from now on, also where it is unchanged.</summary>
	public void ApplyForm() => Implementation.FormParts.Apply(Parts);
	/// <summary>Called after the parts are reset.</summary>
	protected virtual void OnReset() { }
}

/// <summary>A form over an entry of type <typeparamref name="T"/>.</summary>
public abstract class Form<T> : Form
{
	public T Entry { get; protected set; }

	protected Form(T entry, bool sendFeedbackEvery = false, bool autoValidate = false) : base(sendFeedbackEvery, autoValidate) => Entry = entry;

	/// <summary>The entry as the fields now have it.</summary>
	protected virtual T GetCurrentEntry() => Entry;
	public T CurrentEntry => GetCurrentEntry();
}

/// <summary>A list of forms that the user can add to and remove from.</summary>
public class FormList<T> : IFormPart, IEnumerable<T> where T : IFormPart
{
	readonly Func<IEnumerable<T>?> GetItems;
	readonly List<T> List = new();
	bool Modified;
	public event EventHandler? Changed;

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
	public bool Remove(T item) { var removed = List.Remove(item); if (removed) OnChanged(); return removed; }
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

	void OnChanged() { Modified = true; Changed?.Invoke(this, EventArgs.Empty); }

	public bool HasChanged => Modified || List.Any(i => i.HasChanged);
	public bool HasErrors => List.Any(i => i.HasErrors);
	public IEnumerable<string> Errors => List.SelectMany(i => i.Errors);
	public int NumberOfChanges => (Modified ? 1 : 0) + List.Sum(i => i.NumberOfChanges);

	public void Reset()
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

/// <summary>A check of the whole form: wrong while <c>check</c> says so.</summary>
public class FormStateChecker(Func<ErroneousState> check) : BaseEditField
{
	public override bool HasChanged => false;
	public override bool IsErroneous => check().IsErroneous;
	public override string? ErrorText => check() is { IsErroneous: true } s ? s.ErrorText : null;
	public override void Reset() { }
}
