/*
 * Edits the user account linked to a person by wrapping the user management form, and on apply
 * links a newly registered user to that person.
 */
using System.Diagnostics.CodeAnalysis;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.ContextComponents.UserManagement.UI.Controllers;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.UI.React;
using BC;
using BC.Manifest.Person;
using static BC.Manifest.Person.PersonProjection;
using BC.Person.Command;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend.PersonView;

class UserForm : ACL.MUI.Form.Form
{
	private readonly BC.Person.Person.Ref PersonID;
	private          User.Ref            UserID;

	private UserController.UserForm? Form;

	public UserForm(PersonEntry person) : base(false)
	{
		PersonID = person.PersonID;
		UserID   = person.UserID;

		InitForm();
	}

	[MemberNotNull(nameof(Form))]
	private void InitForm()
	{
		// When UserID matches no user entry, a blank form is built, so applying it registers a new
		// user.
		var entry = Projection<UserProjection>.Instance[UserID];
		Form = entry == null ? new UserController.UserForm() : new UserController.UserForm(entry);
	}

	public VNode Render()
		=> Div(
			H3(_: Form!.Entry.Name),
			Form.Render(),
			Button(T.Apply, Apply, Form.HasChanged));

	private CommandAction Apply()
	{
		var command = Form!.Apply();
		if (command is BatchCommand batch)
		{
			// For a person without a login, the batch contains a RegisterUser with a new ID.
			// AssignLogin for that ID is appended, and UserID is updated before InitForm is passed
			// on, so a rebuild loads the new user's entry.
			var registerUser = batch.Commands.OfType<RegisterUser>().FirstOrDefault();
			if (registerUser != null)
				command = new BatchCommand(batch.Commands.Append(new AssignLogin(PersonID, UserID = registerUser.ID)).ToArray());
		}
		return new CommandAction(command, null, InitForm);
	}

}
