// Stand-in for the maker's UI framework (ACL.MUI.Components): a searchable list of entries with a form to create and edit them.
using System.Reflection;
using ACL.ES;
using ACL.MUI.Form;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

public static class EditListComponent<TEntry, TForm, TID> where TForm : Form.Form
{
	public record RenderArgs(TForm? Form, TEntry? Entry);

	/// <summary><paramref name="isDisabled"/> tells whether the entry is disabled now; the button then enables it, else disables it.</summary>
	public record DisableParams(Func<TForm, bool> canDisable, Func<TForm, ICommand> disable, Func<TForm, ICommand> enable);

	/// <summary>Closing (deleting) an entry with a reason; <paramref name="isClosed"/> and <paramref name="reopen"/> may be absent.</summary>
	public record DeleteParams(Func<TEntry?, bool>? isClosed = null, Func<TForm, string, ICommand>? closeOrder = null, Func<TForm, ICommand>? reopen = null);

	/// <summary>How a new entry starts: <paramref name="initial"/> gives its form.</summary>
	public record CreateParams(Func<TForm> initial, bool openAtStart = false, string? buttonText = null, Func<bool>? canCreate = null);

	public class Args
	{
		public Func<int> Amount { get; }
		public Func<IEnumerable<TEntry>> Entries { get; }
		public Func<RenderArgs, VNode?> RenderForm { get; }
		public Func<TEntry, TForm> FormInit { get; }
		public TableComponent<TEntry>.BaseColumn[] Columns { get; }
		public Func<TEntry, string[]>? GetFilterMatchStrings { get; set; }
		public Func<TForm, ICommand?>? ApplyChanges { get; set; }
		public DisableParams? Disable { get; set; }
		public DeleteParams? Delete { get; set; }
		/// <summary>Setting it with <c>openAtStart</c> opens a new entry's form at once.</summary>
		public CreateParams? Create
		{
			get => create;
			set { if ((create = value)?.openAtStart == true && State.Form == null) State.Open(value!.initial(), default); }
		}
		CreateParams? create;
		public bool IsClosable { get; set; }

		internal readonly State State = new();

		public Args(Func<int> amount, Func<IEnumerable<TEntry>> entries, Func<RenderArgs, VNode?> renderForm, Func<TEntry, string[]>? renderListCard,
			Func<TForm, ICommand?>? applyCommand, DisableParams? disable, DeleteParams? delete, CreateParams? create, Func<TEntry, TForm> formInit,
			TableComponent<TEntry>.BaseColumn[] columns)
		{
			Amount = amount;
			Entries = entries;
			RenderForm = renderForm;
			GetFilterMatchStrings = renderListCard;
			ApplyChanges = applyCommand;
			Disable = disable;
			Delete = delete;
			FormInit = formInit;
			Columns = columns;
			Create = create;
		}

		/// <summary>The short form: the rest (search, save, create, disable, delete) is set by the object initializer.</summary>
		public Args(Func<int> entryCount, Func<IEnumerable<TEntry>> entries, Func<RenderArgs, VNode?> list, Func<TEntry, TForm> createForm, TableComponent<TEntry>.BaseColumn[] columns)
			: this(entryCount, entries, list, null, null, null, null, null, createForm, columns) { }
	}

	internal class State
	{
		public TForm? Form;
		public TEntry? Entry;
		public string Search = "";
		public string? Error;
		public string CloseReason = "";
		public readonly TableComponent<TEntry>.SortState Sort = new();
		public void Open(TForm? form, TEntry? entry) { Form = form; Entry = entry; Error = null; CloseReason = ""; }
	}

	static readonly Func<TEntry, TID>? GetID = typeof(TEntry).GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(p => p.PropertyType == typeof(TID)) is { } p
		? e => (TID)p.GetValue(e)! : null;

	static bool SameEntry(TEntry a, TEntry? b) => b != null && (GetID != null ? EqualityComparer<TID>.Default.Equals(GetID(a), GetID(b)) : Equals(a, b));

	/// <summary>Renders the list (search, table, new) and, when one is open, the form with save, cancel, enable/disable and close.</summary>
	public static VNode Use(Args args)
	{
		var s = args.State;
		var entries = args.Entries().Where(e => s.Search.Length == 0 || (args.GetFilterMatchStrings?.Invoke(e) ?? [])
			.Any(m => m?.Contains(s.Search, StringComparison.CurrentCultureIgnoreCase) == true)).ToArray();
		return Div(
			Row(
				Input(s.Search, text => s.Search = text.Trim()).WithAttribute("placeholder", T.Search),
				args.Create is { } create && create.canCreate?.Invoke() != false
					? Button(create.buttonText ?? T.New, () => s.Open(create.initial(), default)) : null,
				Text($"{entries.Length} / {args.Amount()}")),
			TableComponent<TEntry>.Render(entries, args.Columns, e => s.Open(args.FormInit(e), e), e => SameEntry(e, s.Entry), s.Sort),
			s.Form == null ? null : RenderForm(args, s));
	}

	static VNode RenderForm(Args args, State s)
	{
		var form = s.Form!;
		var isNew = s.Entry == null;
		return Div(BasicStyles.Card,
			args.RenderForm(new RenderArgs(form, s.Entry)),
			s.Error == null ? null : Text(s.Error, BasicStyles.ErrorText),
			Row(
				Button(T.Save, () => Send(args, s, () => args.ApplyChanges?.Invoke(form), true)).WithAttribute(form.HasErrors || !form.HasChanged ? "disabled" : "data-ready"),
				Button(T.Cancel, ButtonType.Secondary, () => s.Open(default, default)),
				!isNew && args.Disable is { } d
					? d.canDisable(form) ? Button(T.Enable, () => Send(args, s, () => d.enable(form), false)) : Button(T.Disable, ButtonType.Delete, () => Send(args, s, () => d.disable(form), false))
					: null,
				!isNew && args.Delete is { closeOrder: { } close } del
					? del.isClosed?.Invoke(s.Entry) == true
						? del.reopen == null ? null : Button(T.Enable, () => Send(args, s, () => del.reopen(form), false))
						: Fragment(Input(s.CloseReason, r => s.CloseReason = r).WithAttribute("placeholder", T.Reason),
							Button(T.Delete, ButtonType.Delete, () => Send(args, s, () => close(form, s.CloseReason), false)))
					: null));
	}

	/// <summary>Sends the command; a form with errors is not saved (its errors show), a refusal is shown, success closes the form.</summary>
	static void Send(Args args, State s, Func<ICommand?> getCommand, bool checkForm)
	{
		if (checkForm && s.Form!.HasErrors)
		{
			s.Form.ApplyForm();
			s.Error = string.Join(", ", s.Form.Errors.Distinct());
			return;
		}
		if (getCommand() is not { } command) return;
		new CommandAction(command, e => s.Error = e.Message, () => s.Open(default, default)).Execute();
	}
}
