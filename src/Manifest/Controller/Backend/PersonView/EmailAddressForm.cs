/*
 * Edits one email address of a person, pairing a kind picker with an address field. On save it
 * sends an add or change command through the DataForm base.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using BC;
using static BC.Manifest.Person.PersonProjection;
using BC.Person;
using BC.Person.Command;

namespace MainApp.Manifest.Controller.Backend.PersonView;
using UI = ACL.UI.React;

sealed class EmailAddressForm : DataForm<EmailAddressEntry, AggregateID<EmailAddressInfo>>
{
	private readonly EditField<EmailAddressKind> Kind;
	private readonly EditField<string> Address;


	public EmailAddressForm(EmailAddressEntry entry, Action<AggregateID<EmailAddressInfo>> removeFromList, bool isNew = false, Action<AggregateID<EmailAddressInfo>>? replace = null) : base(entry, removeFromList, isNew, replace)
	{
		Kind = new EditField<EmailAddressKind>(() => Entry.Info?.Kind ?? default);
		// The address uses the NoWhiteSpaceString check; for a new entry the getter yields null
		// because Info is absent.
		Address = new EditField<string>(() => Entry.Info?.Address, s => s, ErroneousState.NoWhiteSpaceString);
	}

	protected override UI.VNode _Render() =>
		DOM.Div(BasicStyles.Section,
			RenderTimestamps(),
			DOM.Row(BasicStyles.AlignItemsBaseline,
				DOM.Text(T.EmailAddressKind, BasicStyles.W10C),
				DOM.EnumPicker(Kind),
				Address.Render(T.Email),
				RenderButtons(true)
			)
		);

	protected override ACL.ES.ICommand Apply()
	{
		var info = new EmailAddressInfo(Entry.ID, Kind.Value, Address.Value);
		// Without stored Info the save adds the address; otherwise it changes the existing one
		// under the same entry ID, scoped to the entry's person.
		return Entry.Info == null
			? new AddEmailAddress(Entry.PersonID, info)
			: new ChangeEmailAddress(Entry.PersonID, info);
	}

	protected override ACL.ES.ICommand Remove(string reason) => new RemoveEmailAddress(Entry.PersonID, Entry.ID, reason);
}
