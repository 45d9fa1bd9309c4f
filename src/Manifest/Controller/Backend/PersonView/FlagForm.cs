/*
 * Edits a person's flag, made of a block-manifesting switch and a checked reason, without issuing
 * commands itself. The caller reads the result through GetInfo.
 */
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using BC;
using BC.Person;

namespace MainApp.Manifest.Controller.Backend.PersonView;
using UI = ACL.UI.React;

sealed class FlagForm : Form
{
	private readonly BoolEditField BlockManifesting;
	private readonly EditField<string> Reason;


	public FlagForm(PersonFlagInfo flag) : base(default)
	{
		BlockManifesting = new BoolEditField(() => flag.BlockManifesting);
		Reason = new EditField<string>(() => flag.Reason, s => s, ErroneousState.NoWhiteSpaceString);
	}

	public UI.VNode Render()
		=> DOM.Row(Styles.ItemsBaseline,
			BlockManifesting.Render(Tr.BlockManifesting),
			Reason.Render(Tr.Reason)
		);

	/// <summary>
	/// Builds a new PersonFlagInfo from the current field values.
	/// </summary>
	public PersonFlagInfo GetInfo() => new(BlockManifesting.Value, Reason.Value);
}
