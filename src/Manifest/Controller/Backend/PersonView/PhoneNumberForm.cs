/*
 * Edits one phone number of a person with a kind picker and a number field on one row. It supplies
 * the add, change or remove command that the DataForm base runs.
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

sealed class PhoneNumberForm : DataForm<PhoneNumberEntry, AggregateID<PhoneNumberInfo>>
{
	private readonly EditField<PhonenumberKind> Kind;
	private readonly EditField<string> Number;


	public PhoneNumberForm(PhoneNumberEntry entry, Action<AggregateID<PhoneNumberInfo>> removeFromList, bool isNew = false, Action<AggregateID<PhoneNumberInfo>>? replace = null) : base(entry, removeFromList, isNew, replace)
	{
		// A new entry has no Info, so the kind starts at the enum default and the number at null;
		// the number also carries the NoWhiteSpaceString check.
		Kind = new EditField<PhonenumberKind>(() => Entry.Info?.Kind ?? default);
		Number = new EditField<string>(() => Entry.Info?.Number, s => s, ErroneousState.NoWhiteSpaceString);
	}

	protected override UI.VNode _Render() =>
		DOM.Div(BasicStyles.Section,
			RenderTimestamps(),
			DOM.Row(BasicStyles.AlignItemsBaseline,
				DOM.Text(T.PhoneNumberKind, BasicStyles.W10C),
				DOM.EnumPicker(Kind),
				Number.Render(T.PhoneNumber),
				RenderButtons(true)
			)
		);

	protected override ACL.ES.ICommand Apply()
	{
		var info = new PhoneNumberInfo(Entry.ID, Kind.Value, Number.Value);
		// Whether Info exists picks AddPhoneNumber or ChangePhoneNumber. Both name the person and
		// carry the entry's ID inside the info.
		return Entry.Info == null
			? new AddPhoneNumber(Entry.PersonID, info)
			: new ChangePhoneNumber(Entry.PersonID, info);
	}

	protected override ACL.ES.ICommand Remove(string reason) => new RemovePhoneNumber(Entry.PersonID, Entry.ID, reason);
}
