/*
 * Base for the person forms that each edit one list entry. Subclasses render their fields and
 * build the add, change and remove commands. This class supplies the save, reset and remove
 * controls, the timestamp row and the error line. A save runs the subclass's command through a
 * CommandAction. On success it clears the error and calls the optional replace callback; on
 * failure it stores the exception message for display.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI;
using static BC.Manifest.Person.PersonProjection;
using BC.Person;
using BC.Person.Command;

namespace MainApp.Manifest.Controller.Backend.PersonView;
using UI = ACL.UI.React;

abstract class DataForm<T, TID> : Form<T> where T : DataEntry<TID>
{
	protected readonly Action<TID> RemoveFromList;
	protected readonly bool IsNew;
	protected readonly Action<TID> Replace;
	protected string? Error;


	protected DataForm(T entry, Action<TID> removeFromList, bool isNew, Action<TID>? replace) : base(entry)
	{
		RemoveFromList = removeFromList;
		IsNew = isNew;
		Replace = replace;
	}

	/// <summary>
	/// Keying the node by the form instance keeps sibling entries of the same list distinct between
	/// renders.
	/// </summary>
	public UI.VNode Render() => _Render().WithKey(this);
	protected abstract UI.VNode _Render();

	/// <summary>
	/// A timestamp still at its default value is treated as unset, and its icon and date are left
	/// out.
	/// </summary>
	protected UI.VNode RenderTimestamps()
		=> DOM.Row(Styles.TextXs & Styles.ItemsBaseline & Styles.TextGray400,
			Entry.Created != default ? DOM.Fragment(DOM.Icon("fas fa-plus"), DOM.Text(Entry.Created.ToShortDatePattern())) : null,
			Entry.LastChanged != default ? DOM.Fragment(DOM.Icon("fas fa-edit"), DOM.Text(Entry.LastChanged.ToShortDatePattern())) : null
		);


	/// <summary>
	/// Save and reset appear only after a field has changed, and in icon mode save is hidden while
	/// any field has errors. Apply is called inside the click handler, so the command uses the
	/// field values at click time. A new entry is dropped from the list directly, with no reason,
	/// while a stored one goes through the deletion confirmation with Remove.
	/// </summary>
	protected UI.VNode RenderButtons(bool useIcons = false)
		=> DOM.Row(
			HasChanged ? DOM.Fragment(
				useIcons
					? HasErrors
						? null
						: DOM.IconButton("fas fa-save", () => new CommandAction(Apply(), e => Error = e.Message, OnApply))
					: DOM.Button(ACL.MUI.T.Apply, () => new CommandAction(Apply(), e => Error = e.Message, OnApply), !HasErrors),
				useIcons
					? IsNew ? null : DOM.IconButton(DOM.IconButtonType.Reset, Reset)
					: IsNew ? null : DOM.Button(ACL.MUI.T.Cancel, DOM.ButtonType.Gray, Reset)
			) : null,
			useIcons
				? IsNew
					? DOM.IconButton(DOM.IconButtonType.Remove, OnRemove)
					: DeletionConfirmationComponent.Use(Remove, null, OnRemove, open => DOM.IconButton(DOM.IconButtonType.Remove, open))
				: IsNew
					? DOM.Button(ACL.MUI.T.Remove, DOM.ButtonType.Red, OnRemove)
					: DeletionConfirmationComponent.Use(Remove, null, OnRemove),
			DOM.Text(Error, BasicStyles.DangerText)
		);
	protected abstract ACL.ES.ICommand Apply();
	protected abstract ACL.ES.ICommand Remove(string reason);

	private void OnApply()
	{
		Error = null;
		Replace?.Invoke(Entry.ID);
	}
	private void OnRemove() => RemoveFromList(Entry.ID);
}
