// Stand-in for the maker's user management (ACL.ContextComponents.UserManagement.BC.Role): roles that grant permissions.
using System.Collections;
using ACL.ContextComponents.UserManagement.BC.Role.Command;
using ACL.ContextComponents.UserManagement.BC.Role.Event;
using ACL.ES;

namespace ACL.ContextComponents.UserManagement.BC.Role
{
	public record RoleInfo(string Name, BasePermission[] Permissions);

	/// <summary>A role: a name and the permissions its users get, unless it is disabled or closed.</summary>
	public class Role : Aggregate
	{
		bool Exists, IsDisabled, IsClosed;

		IAggregateMessage Handle(CreateRole c)
		{
			Check(!Exists, "The role exists already");
			Validate(c.ID, c.Info);
			return new RoleCreated(c.ID, c.Info);
		}

		IAggregateMessage Handle(ChangeRole c)
		{
			CheckOpen();
			Validate(c.ID, c.Info);
			return new RoleChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableRole c)
		{
			CheckOpen();
			if (!IsDisabled) yield return new RoleDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableRole c)
		{
			CheckOpen();
			if (IsDisabled) yield return new RoleEnabled(c.ID);
		}

		IAggregateMessage Handle(CloseRole c)
		{
			CheckOpen();
			return new RoleClosed(c.ID, c.Reason);
		}

		void CheckOpen()
		{
			Check(Exists, "Unknown role");
			Check(!IsClosed, "The role is closed");
		}

		static void Validate(AggregateID<Role> id, RoleInfo info)
		{
			Check(!string.IsNullOrWhiteSpace(info.Name), "The role needs a name");
			Check(!RoleProjection.Instance.Any(r => r.RoleID != id && !r.IsClosed && string.Equals(r.Name, info.Name.Trim(), StringComparison.OrdinalIgnoreCase)), "A role of this name exists already");
		}

		void On(RoleCreated e) => Exists = true;
		void On(RoleDisabled e) => IsDisabled = true;
		void On(RoleEnabled e) => IsDisabled = false;
		void On(RoleClosed e) => IsClosed = true;
	}

	/// <summary>All roles by id.</summary>
	public class RoleProjection : Projection<RoleProjection>, IEnumerable<RoleProjection.RoleEntry>
	{
		public record RoleEntry(AggregateID<Role> RoleID, RoleInfo Info, bool IsDisabled = false, bool IsClosed = false)
		{
			public string Name => Info.Name;
			public BasePermission[] Permissions => Info.Permissions ?? [];
			public bool HasPermission(BasePermission permission) => !IsDisabled && !IsClosed && Permissions.Contains(permission);
		}

		readonly Dictionary<AggregateID<Role>, RoleEntry> Entries = new();

		public RoleEntry? this[AggregateID<Role> id] => Entries.GetValueOrDefault(id);
		public int Count => Entries.Count;
		/// <summary>The roles that are not closed.</summary>
		public IEnumerable<RoleEntry> OpenRoles => Entries.Values.Where(r => !r.IsClosed);
		public IEnumerator<RoleEntry> GetEnumerator() => Entries.Values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		void Update(AggregateID<Role> id, Func<RoleEntry, RoleEntry> change)
		{
			if (Entries.TryGetValue(id, out var entry)) Entries[id] = change(entry);
		}

		void On(RoleCreated e) => Entries[e.ID] = new(e.ID, e.Info with { Name = e.Info.Name.Trim() });
		void On(RoleChanged e) => Update(e.ID, r => r with { Info = e.Info with { Name = e.Info.Name.Trim() } });
		void On(RoleDisabled e) => Update(e.ID, r => r with { IsDisabled = true });
		void On(RoleEnabled e) => Update(e.ID, r => r with { IsDisabled = false });
		void On(RoleClosed e) => Update(e.ID, r => r with { IsClosed = true });
	}
}

namespace ACL.ContextComponents.UserManagement.BC.Role.Command
{
	public record CreateRole(AggregateID<Role> ID, RoleInfo Info) : AggregateCommand<Role>(ID);
	public record ChangeRole(AggregateID<Role> ID, RoleInfo Info) : AggregateCommand<Role>(ID);
	public record DisableRole(AggregateID<Role> ID) : AggregateCommand<Role>(ID);
	public record EnableRole(AggregateID<Role> ID) : AggregateCommand<Role>(ID);
	public record CloseRole(AggregateID<Role> ID, string? Reason) : AggregateCommand<Role>(ID);
}

namespace ACL.ContextComponents.UserManagement.BC.Role.Event
{
	public record RoleCreated(AggregateID<Role> ID, RoleInfo Info) : AggregateEvent<Role>(ID);
	public record RoleChanged(AggregateID<Role> ID, RoleInfo Info) : AggregateEvent<Role>(ID);
	public record RoleDisabled(AggregateID<Role> ID) : AggregateEvent<Role>(ID);
	public record RoleEnabled(AggregateID<Role> ID) : AggregateEvent<Role>(ID);
	public record RoleClosed(AggregateID<Role> ID, string? Reason) : AggregateEvent<Role>(ID);
}
