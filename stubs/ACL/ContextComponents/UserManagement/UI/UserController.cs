// Stand-in for the maker's user management (ACL.ContextComponents.UserManagement.UI.Controllers): the users screen.
using ACL.ContextComponents.UserManagement.BC.Role;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using static ACL.MUI.DOM;
using UserEntry = ACL.ContextComponents.UserManagement.BC.User.UserProjection.UserEntry;

namespace ACL.ContextComponents.UserManagement.UI.Controllers;

/// <summary>Lists the users; creates and edits them (login name, password, roles) and disables them.</summary>
public class UserController
{
	readonly EditListComponent<UserEntry, UserForm, AggregateID<User>>.Args Args;

	public UserController(params TableComponent<UserEntry>.BaseColumn[] additionalColumns)
	{
		Args = new(() => UserProjection.Instance.Count, () => UserProjection.Instance.OrderBy(u => u.Name, StringComparer.CurrentCultureIgnoreCase),
			a => a.Form?.Render(), u => [u.Name, u.FullName ?? "", u.EMail ?? "", RoleNames(u)], f => f.Apply(),
			new(f => f.Entry.IsDisabled, f => new DisableUser(f.Entry.UserID), f => new EnableUser(f.Entry.UserID)),
			null, new(() => new UserForm()), e => new UserForm(e),
			[
				new TableComponent<UserEntry>.TextColumn(T.Name, u => u.Name, 20),
				new TableComponent<UserEntry>.TextColumn(Texts.Roles, RoleNames, 30),
				.. additionalColumns,
				new TableComponent<UserEntry>.CheckboxColumn(T.Enabled, u => !u.IsDisabled, 8)
			]);
	}

	static string RoleNames(UserEntry u) => string.Join(", ", u.Roles.Where(r => !r.IsClosed).Select(r => r.Name));

	public VNode Render() => Div(Styles.Screen, Element("h2", Styles.Title, T.Tr("Users", "Benutzer")), EditListComponent<UserEntry, UserForm, AggregateID<User>>.Use(Args));

	/// <summary>Edits one user; a new one gets a password that must be given twice.</summary>
	public class UserForm : Form<UserEntry>
	{
		readonly EditField<string> Name;
		readonly PasswordField Password, RepeatPassword;
		readonly Dictionary<AggregateID<Role>, BoolEditField> Roles = new();
		readonly AggregateID<User> NewID = AggregateID<User>.Create();

		public UserForm() : this(new UserEntry(default, "", [])) { }

		public UserForm(UserEntry entry) : base(entry)
		{
			Name = new(() => Entry.Name, s => s.Trim(), ErroneousState.NoWhiteSpaceString);
			Password = new(p => IsNew && string.IsNullOrEmpty(p) ? new(true, T.MustNotBeEmpty) : ErroneousState.False);
			RepeatPassword = new(p => p == Password.Value ? ErroneousState.False : new(true, T.Tr("The passwords don't match", "Die Passwörter stimmen nicht überein")));
			foreach (var role in RoleProjection.Instance.Where(r => !r.IsClosed || entry.RoleIDs.Contains(r.RoleID)).OrderBy(r => r.Name))
				RegisterForms(Roles[role.RoleID] = new BoolEditField(() => Entry.RoleIDs.Contains(role.RoleID)));
		}

		bool IsNew => Entry.UserID.IsEmpty;
		AggregateID<Role>[] RoleIDs => Roles.Where(r => r.Value.Value).Select(r => r.Key).ToArray();

		public VNode Render() => Div(
			Row(BasicStyles.AlignItemsBaseline, Name.Render(T.Name),
				Password.Render(IsNew ? T.Tr("Password", "Passwort") : T.Tr("New password", "Neues Passwort")),
				RepeatPassword.Render(T.RepeatPassword)),
			Text(Texts.Roles, BasicStyles.Label),
			Roles.Count == 0 ? Text(T.Tr("No roles yet: create them under Roles.", "Noch keine Rollen: unter Rollen anlegen."), Styles.Hint)
				: Div(Styles.PermissionGrid, Roles.Select(r => r.Value.Render(RoleProjection.Instance[r.Key]?.Name))));

		/// <summary>A new user: a batch with the <see cref="RegisterUser"/>; else a batch of the changes made.</summary>
		public ICommand Apply() => IsNew
			? new BatchCommand(new RegisterUser(NewID, Name.Value, Password.Value ?? "", RepeatPassword.Value ?? "", RoleIDs))
			: new BatchCommand(
				Name.HasChanged ? new ChangeUserName(Entry.UserID, Name.Value) : null,
				Password.Value != null ? new ChangeUserPassword(Entry.UserID, Password.Value, RepeatPassword.Value ?? "") : null,
				Roles.Values.Any(r => r.HasChanged) ? new ChangeUserRoles(Entry.UserID, RoleIDs) : null);

		protected override UserEntry GetCurrentEntry() => Entry with { Name = Name.Value, RoleIDs = RoleIDs };
	}
}
