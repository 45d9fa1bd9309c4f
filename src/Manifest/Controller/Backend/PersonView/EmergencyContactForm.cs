/*
 * Edits one emergency contact of a person as a name and a phone number on a single row, next to
 * the shared save and remove buttons. It builds the matching add, change or remove command for the
 * DataForm base.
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

sealed class EmergencyContactForm : DataForm<EmergencyContactEntry, AggregateID<EmergencyContactInfo>>
{
	private readonly EditField<string> Name;
	private readonly EditField<string> PhoneNumber;


	public EmergencyContactForm(EmergencyContactEntry entry, Action<AggregateID<EmergencyContactInfo>> removeFromList, bool isNew = false, Action<AggregateID<EmergencyContactInfo>>? replace = null) : base(entry, removeFromList, isNew, replace)
	{
		// Both fields use the NoWhiteSpaceString check, and for a new entry both start as null.
		Name = new EditField<string>(() => Entry.Info?.Name, s => s, ErroneousState.NoWhiteSpaceString);
		PhoneNumber = new EditField<string>(() => Entry.Info?.PhoneNumber, s => s, ErroneousState.NoWhiteSpaceString);
	}

	protected override UI.VNode _Render() =>
		DOM.Div(BasicStyles.Section,
			RenderTimestamps(),
			DOM.Row(BasicStyles.AlignItemsBaseline,
				Name.Render(T.Name),
				PhoneNumber.Render(T.PhoneNumber),
				RenderButtons(true)
			)
		);

	protected override ACL.ES.ICommand Apply()
	{
		var info = new EmergencyContactInfo(Entry.ID, Name.Value, PhoneNumber.Value);
		// A null Info picks AddEmergencyContact; a stored contact is updated with
		// ChangeEmergencyContact, keyed by the entry's person.
		return Entry.Info == null
			? new AddEmergencyContact(Entry.PersonID, info)
			: new ChangeEmergencyContact(Entry.PersonID, info);
	}

	protected override ACL.ES.ICommand Remove(string reason) => new RemoveEmergencyContact(Entry.PersonID, Entry.ID, reason);
}
