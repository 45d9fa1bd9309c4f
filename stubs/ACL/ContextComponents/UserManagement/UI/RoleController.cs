// Stand-in for the maker's user management (ACL.ContextComponents.UserManagement.UI.Controllers): the roles screen.
using System.Text.RegularExpressions;
using ACL.ContextComponents.UserManagement.BC;
using ACL.ContextComponents.UserManagement.BC.Role;
using ACL.ContextComponents.UserManagement.BC.Role.Command;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using static ACL.MUI.DOM;
using RoleEntry = ACL.ContextComponents.UserManagement.BC.Role.RoleProjection.RoleEntry;

namespace ACL.ContextComponents.UserManagement.UI.Controllers;

static class Texts
{
	public static string Roles => T.Tr("Roles", "Rollen");
	public static string Permissions => T.Tr("Permissions", "Berechtigungen");
	/// <summary>"ManageTaxRates" as "Manage tax rates".</summary>
	public static string Label(BasePermission p) => Regex.Replace(p.Name, "(?<=[a-z0-9])([A-Z])", m => " " + m.Value.ToLowerInvariant());
}

/// <summary>Lists the roles; creates and edits them (name and the permissions of <typeparamref name="TPermission"/> and the framework's own), disables and closes them.</summary>
public class RoleController<TPermission> where TPermission : struct, Enum
{
	static readonly BasePermission[] AllPermissions = [.. BasePermission.All, .. Enum.GetValues<TPermission>().Select(p => (BasePermission)p).Distinct()];

	readonly EditListComponent<RoleEntry, RoleForm, AggregateID<Role>>.Args Args = new(
		() => RoleProjection.Instance.OpenRoles.Count(), () => RoleProjection.Instance.OpenRoles.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase),
		a => a.Form?.Render(), r => [r.Name, .. r.Permissions.Select(Texts.Label)], f => f.Apply(),
		new(f => f.Entry.IsDisabled, f => new DisableRole(f.Entry.RoleID), f => new EnableRole(f.Entry.RoleID)),
		new(r => r?.IsClosed == true, (f, reason) => new CloseRole(f.Entry.RoleID, reason)),
		new(() => new RoleForm()), e => new RoleForm(e),
		[
			new TableComponent<RoleEntry>.TextColumn(T.Name, r => r.Name, 20),
			new TableComponent<RoleEntry>.TextColumn(Texts.Permissions, r => string.Join(", ", r.Permissions.Select(Texts.Label)), 50),
			new TableComponent<RoleEntry>.CheckboxColumn(T.Enabled, r => !r.IsDisabled, 8)
		]);

	public VNode Render() => Div(Styles.Screen, Element("h2", Styles.Title, Texts.Roles), EditListComponent<RoleEntry, RoleForm, AggregateID<Role>>.Use(Args));

	/// <summary>Edits one role: its name and a check box per permission.</summary>
	public class RoleForm : Form<RoleEntry>
	{
		readonly EditField<string> Name;
		readonly Dictionary<BasePermission, BoolEditField> Permissions = new();

		public RoleForm() : this(new RoleEntry(default, new RoleInfo("", []))) { }

		public RoleForm(RoleEntry entry) : base(entry)
		{
			Name = new(() => Entry.Name, s => s.Trim(), ErroneousState.NoWhiteSpaceString);
			foreach (var p in AllPermissions)
				RegisterForms(Permissions[p] = new BoolEditField(() => Entry.Permissions.Contains(p)));
		}

		BasePermission[] Selected => [.. Entry.Permissions.Where(p => !Permissions.ContainsKey(p)), .. Permissions.Where(p => p.Value.Value).Select(p => p.Key)];

		void SetAll(bool value) { foreach (var f in Permissions.Values) f.Value = value; }

		public VNode Render() => Div(
			Name.Render(T.Name),
			Row(Text(Texts.Permissions, BasicStyles.Label),
				Button(T.Tr("All", "Alle"), ButtonType.Secondary, () => SetAll(true)),
				Button(T.None, ButtonType.Secondary, () => SetAll(false))),
			Div(Styles.PermissionGrid, Permissions.Select(p => p.Value.Render(Texts.Label(p.Key)))));

		public ICommand Apply() => Entry.RoleID.IsEmpty
			? new CreateRole(AggregateID<Role>.Create(), new RoleInfo(Name.Value, Selected))
			: new ChangeRole(Entry.RoleID, new RoleInfo(Name.Value, Selected));

		protected override RoleEntry GetCurrentEntry() => Entry with { Info = new RoleInfo(Name.Value, Selected) };
	}
}
