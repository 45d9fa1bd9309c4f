// Stand-in for the maker's user management (ACL.ContextComponents.UserManagement.BC.User): users, their passwords, roles and logins.
using System.Collections;
using System.Runtime.CompilerServices;
using ACL.ContextComponents.UserManagement.BC.Identity.Users;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.ContextComponents.UserManagement.BC.User.Event;
using ACL.ES;
using ACL.UI.Manager;
using RoleID = ACL.ES.AggregateID<ACL.ContextComponents.UserManagement.BC.Role.Role>;

namespace ACL.ContextComponents.UserManagement.BC.User
{
	/// <summary>A user: a unique login name, a hashed password, roles; disabled users cannot log in.</summary>
	public class User : Aggregate
	{
		/// <summary>A reference to a user, interchangeable with its id.</summary>
		public readonly record struct Ref(Guid ID)
		{
			public static implicit operator AggregateID<User>(Ref r) => new(r.ID);
			public static implicit operator Ref(AggregateID<User> id) => new(id.ID);
			public override string ToString() => ID.ToString();
		}

		bool Exists, IsDisabled;
		string? Hash;
		readonly HashSet<string> UsedTokens = new();

		IAggregateMessage Handle(RegisterUser c) => Register(c.ID, c.Name, c.Password, c.RepeatPassword, c.RoleIDs ?? [], null, null, false);
		IAggregateMessage Handle(SelfRegisterUser c) => Register(c.ID, c.Name, c.Password, c.RepeatPassword, [], c.FullName, c.EMail, true);

		IAggregateMessage Register(AggregateID<User> id, string? name, string? password, string? repeat, RoleID[] roles, string? fullName, string? email, bool self)
		{
			Check(!Exists, "The user exists already");
			CheckName(id, name);
			CheckPassword(password, repeat);
			return new UserRegistered(id, name!.Trim(), PasswordHash.Create(password!), roles.Distinct().ToArray(), fullName, email, self);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeUserName c)
		{
			Check(Exists, "Unknown user");
			CheckName(c.ID, c.Name);
			if (UserProjection.Instance[c.ID]?.Name != c.Name.Trim()) yield return new UserNameChanged(c.ID, c.Name.Trim());
		}

		IAggregateMessage Handle(ChangeUserPassword c)
		{
			Check(Exists, "Unknown user");
			CheckPassword(c.Password, c.RepeatPassword);
			return new UserPasswordChanged(c.ID, PasswordHash.Create(c.Password), null);
		}

		IAggregateMessage Handle(ChangeOwnUserPassword c)
		{
			Check(Exists && !IsDisabled, "Unknown user");
			Check(PasswordHash.Verify(c.OldPassword, Hash), "The old password is wrong");
			CheckPassword(c.Password, c.RepeatPassword);
			return new UserPasswordChanged(c.ID, PasswordHash.Create(c.Password), null);
		}

		IAggregateMessage Handle(ChangeOwnUserPasswordWithToken c)
		{
			Check(Exists && !IsDisabled, "Unknown user");
			string? email = null;
			Check(TokenHelper.IsValidToken(c.Token, c.MaxAge, ref email) && !UsedTokens.Contains(c.Token), "The link has expired");
			CheckPassword(c.Password, c.RepeatPassword);
			return new UserPasswordChanged(c.ID, PasswordHash.Create(c.Password), c.Token);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeUserRoles c)
		{
			Check(Exists, "Unknown user");
			var roles = (c.RoleIDs ?? []).Distinct().ToArray();
			if (!roles.ToHashSet().SetEquals(UserProjection.Instance[c.ID]?.RoleIDs ?? [])) yield return new UserRolesChanged(c.ID, roles);
		}

		IEnumerable<IAggregateMessage> Handle(DisableUser c)
		{
			Check(Exists, "Unknown user");
			if (!IsDisabled) yield return new UserDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableUser c)
		{
			Check(Exists, "Unknown user");
			if (IsDisabled) yield return new UserEnabled(c.ID);
		}

		IAggregateMessage Handle(LoginUser c)
		{
			Check(Exists && !IsDisabled && PasswordHash.Verify(c.Password, Hash), UserProjection.WrongLogin);
			return new UserLoggedIn(c.ID, c.MachineId);
		}

		IEnumerable<IAggregateMessage> Handle(LogoutUser c)
		{
			if (Exists) yield return new UserLoggedOut(c.ID, c.MachineId);
		}

		static void CheckName(AggregateID<User> id, string? name)
		{
			Check(!string.IsNullOrWhiteSpace(name), "The user needs a login name");
			Check(!UserProjection.Instance.GetUsersByLoginName(name).Any(u => u.UserID != id), "The login name is taken");
		}

		static void CheckPassword(string? password, string? repeat)
		{
			Check(!string.IsNullOrEmpty(password), "The password must not be empty");
			Check(password == repeat, "The passwords don't match");
		}

		void On(UserRegistered e) => (Exists, Hash) = (true, e.PasswordHash);
		void On(UserPasswordChanged e)
		{
			Hash = e.PasswordHash;
			if (e.Token != null) UsedTokens.Add(e.Token);
		}
		void On(UserDisabled e) => IsDisabled = true;
		void On(UserEnabled e) => IsDisabled = false;
	}

	/// <summary>All users; <see cref="CurrentUser"/> is the user of the session being handled.</summary>
	public class UserProjection : Projection<UserProjection>, IEnumerable<UserProjection.UserEntry>
	{
		public record UserEntry(AggregateID<User> UserID, string Name, RoleID[] RoleIDs, bool IsDisabled = false, string? FullName = null, string? EMail = null, bool SelfRegistered = false)
		{
			/// <summary>Whether one of the user's enabled roles grants <paramref name="permission"/>.</summary>
			public virtual bool HasPermission(BasePermission permission) =>
				!IsDisabled && RoleIDs.Any(r => Role.RoleProjection.Instance[r]?.HasPermission(permission) == true);
			public IEnumerable<Role.RoleProjection.RoleEntry> Roles => RoleIDs.Select(r => Role.RoleProjection.Instance[r]).Where(r => r != null)!;
		}

		/// <summary>The user the program runs as without login (and for its own start-up work): has every permission.</summary>
		public record DebugAdminEntry() : UserEntry(default, "admin", [])
		{
			public override bool HasPermission(BasePermission permission) => true;
		}

		internal static string WrongLogin => MUI.T.Tr("Wrong user name or password", "Falscher Benutzername oder falsches Passwort");

		readonly Dictionary<AggregateID<User>, UserEntry> Entries = new();
		readonly Dictionary<AggregateID<User>, string> Hashes = new();
		readonly Dictionary<string, AggregateID<User>> LoggedInMachines = new();

		public UserEntry? this[AggregateID<User> id] => Entries.GetValueOrDefault(id);
		public int Count => Entries.Count;
		public IEnumerable<UserEntry> AllUsers => Entries.Values;
		public IEnumerable<UserEntry> GetUsersByLoginName(string? name) =>
			Entries.Values.Where(u => string.Equals(u.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
		public bool CheckPassword(AggregateID<User> id, string? password) => PasswordHash.Verify(password, Hashes.GetValueOrDefault(id));
		/// <summary>The enabled user last logged in on <paramref name="machineId"/> and not logged out there since.</summary>
		public UserEntry? GetLoggedInUser(string? machineId) =>
			machineId != null && LoggedInMachines.TryGetValue(machineId, out var id) && this[id] is { IsDisabled: false } u ? u : null;
		public IEnumerator<UserEntry> GetEnumerator() => Entries.Values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		void Update(AggregateID<User> id, Func<UserEntry, UserEntry> change)
		{
			if (Entries.TryGetValue(id, out var entry)) Entries[id] = change(entry);
		}

		void On(UserRegistered e)
		{
			Entries[e.ID] = new(e.ID, e.Name, e.RoleIDs ?? [], false, e.FullName, e.EMail, e.SelfRegistered);
			Hashes[e.ID] = e.PasswordHash;
		}
		void On(UserNameChanged e) => Update(e.ID, u => u with { Name = e.Name });
		void On(UserPasswordChanged e) => Hashes[e.ID] = e.PasswordHash;
		void On(UserRolesChanged e) => Update(e.ID, u => u with { RoleIDs = e.RoleIDs ?? [] });
		void On(UserDisabled e) => Update(e.ID, u => u with { IsDisabled = true });
		void On(UserEnabled e) => Update(e.ID, u => u with { IsDisabled = false });
		void On(UserLoggedIn e)
		{
			if (e.MachineId != null) LoggedInMachines[e.MachineId] = e.ID;
		}
		void On(UserLoggedOut e)
		{
			if (e.MachineId != null && LoggedInMachines.GetValueOrDefault(e.MachineId) == e.ID) LoggedInMachines.Remove(e.MachineId);
		}

		static readonly ConditionalWeakTable<ISimpleSession, StrongBox<UserEntry?>> SessionUsers = new();
		static readonly AsyncLocal<UserEntry?> OutsideSession = new();

		/// <summary>The logged-in user of the session being handled (kept per session); outside a session, of the running flow. A stored user is read fresh: role changes apply at once, a disabled user is logged out.</summary>
		public static UserEntry? CurrentUser
		{
			get
			{
				var user = CurrentSession.Instance is { } s ? SessionUsers.TryGetValue(s, out var box) ? box.Value : null : OutsideSession.Value;
				return user is DebugAdminEntry || user == null ? user : Instance[user.UserID] is { } fresh ? fresh.IsDisabled ? null : fresh : user;
			}
			set
			{
				if (CurrentSession.Instance is { } s) SessionUsers.AddOrUpdate(s, new(value));
				else OutsideSession.Value = value;
			}
		}
	}
}

namespace ACL.ContextComponents.UserManagement.BC.User.Command
{
	public record RegisterUser(AggregateID<User> ID, string Name, string Password, string RepeatPassword, RoleID[] RoleIDs) : AggregateCommand<User>(ID);
	public record SelfRegisterUser(AggregateID<User> ID, string? Name, string? Password, string? RepeatPassword, string? FullName, string? EMail) : AggregateCommand<User>(ID);
	public record ChangeUserName(AggregateID<User> ID, string Name) : AggregateCommand<User>(ID);
	public record ChangeUserPassword(AggregateID<User> ID, string Password, string RepeatPassword) : AggregateCommand<User>(ID);
	public record ChangeOwnUserPassword(AggregateID<User> ID, string OldPassword, string Password, string RepeatPassword) : AggregateCommand<User>(ID);
	public record ChangeOwnUserPasswordWithToken(AggregateID<User> ID, string Password, string RepeatPassword, string Token, TimeSpan MaxAge) : AggregateCommand<User>(ID);
	public record ChangeUserRoles(AggregateID<User> ID, RoleID[] RoleIDs) : AggregateCommand<User>(ID);
	public record DisableUser(AggregateID<User> ID) : AggregateCommand<User>(ID);
	public record EnableUser(AggregateID<User> ID) : AggregateCommand<User>(ID);
	/// <summary>Checks the password; refused when it is wrong or the user is disabled. A machine id keeps the user logged in there.</summary>
	public record LoginUser(AggregateID<User> ID, string? Password, string? MachineId = null) : AggregateCommand<User>(ID);
	public record LogoutUser(AggregateID<User> ID, string? MachineId = null, string? SessionHash = null) : AggregateCommand<User>(ID);
}

namespace ACL.ContextComponents.UserManagement.BC.User.Event
{
	public record UserRegistered(AggregateID<User> ID, string Name, string PasswordHash, RoleID[] RoleIDs, string? FullName, string? EMail, bool SelfRegistered) : AggregateEvent<User>(ID);
	public record UserNameChanged(AggregateID<User> ID, string Name) : AggregateEvent<User>(ID);
	/// <summary><paramref name="Token"/>: the reset token used, if any (a token serves once).</summary>
	public record UserPasswordChanged(AggregateID<User> ID, string PasswordHash, string? Token) : AggregateEvent<User>(ID);
	public record UserRolesChanged(AggregateID<User> ID, RoleID[] RoleIDs) : AggregateEvent<User>(ID);
	public record UserDisabled(AggregateID<User> ID) : AggregateEvent<User>(ID);
	public record UserEnabled(AggregateID<User> ID) : AggregateEvent<User>(ID);
	public record UserLoggedIn(AggregateID<User> ID, string? MachineId) : AggregateEvent<User>(ID);
	public record UserLoggedOut(AggregateID<User> ID, string? MachineId) : AggregateEvent<User>(ID);
	/// <summary>Published (not stored) when someone asks for a reset link for <paramref name="Email"/>.</summary>
	public record PasswordResetRequested(AggregateID<User> ID, string? Email) : AggregateEvent<User>(ID);
}
