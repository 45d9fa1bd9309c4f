// Stand-in for the maker's user management (ACL.ContextComponents.UserManagement.UI.Controllers): login, logout and the logged-in user's page.
using System.Diagnostics.CodeAnalysis;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.MUI;
using ACL.UI.Manager;
using ACL.UI.React;
using static ACL.MUI.DOM;
using UserEntry = ACL.ContextComponents.UserManagement.BC.User.UserProjection.UserEntry;

namespace ACL.ContextComponents.UserManagement.UI.Controllers
{
	/// <summary>
	/// With <paramref name="loginRequired"/> (the <c>login</c> setting) a session without a user gets the login screen; without it the session runs as the
	/// debug admin. <paramref name="onLoginChanged"/> runs after each login and logout.
	/// </summary>
	public class LoginController<TSession>(TSession session, Action onLoginChanged, bool loginRequired) where TSession : BaseSession<TSession>
	{
		string UserName = "", Password = "";
		string? Error;

		/// <summary>The login screen, or null when the session has a user.</summary>
		public VNode? Render()
		{
			if (!loginRequired)
			{
				UserProjection.CurrentUser ??= new UserProjection.DebugAdminEntry();
				return null;
			}
			if (UserProjection.CurrentUser != null) return null;
			return Div(Styles.LoginBox,
				Element("h2", Styles.Title, T.Tr("Login", "Anmelden")),
				Div(BasicStyles.Field, Text(T.Tr("User name", "Benutzername"), BasicStyles.Label), Input(UserName, s => UserName = s.Trim()).WithAttribute("autocomplete", "username")),
				Div(BasicStyles.Field, Text(T.Tr("Password", "Passwort"), BasicStyles.Label), Input(Password, s => Password = s, "password").WithAttribute("autocomplete", "current-password")),
				Error == null ? null : Text(Error, BasicStyles.ErrorText),
				Button(T.Tr("Login", "Anmelden"), Login));
		}

		void Login()
		{
			var user = UserProjection.Instance.GetUsersByLoginName(UserName).FirstOrDefault();
			try
			{
				if (user == null) throw new ES.CommandRejectedException(UserProjection.WrongLogin);
				Application.Bus.Send(new LoginUser(user.UserID, Password));
			}
			catch (Exception e)
			{
				Error = e is ES.CommandRejectedException ? e.Message : UserProjection.WrongLogin;
				Password = "";
				return;
			}
			(UserProjection.CurrentUser, Password, Error) = (user, "", null);
			onLoginChanged();
		}

		/// <summary>Logs the session's user out; without the login setting the session starts again as the debug admin.</summary>
		public void Logout()
		{
			if (UserProjection.CurrentUser is { UserID.IsEmpty: false } user)
				try { Application.Bus.Send(new LogoutUser(user.UserID, null, session.Hash)); }
				catch (Exception e) { Sys.Log.Error(e); }
			(UserProjection.CurrentUser, UserName, Password, Error) = (null, "", "", null);
			onLoginChanged();
		}

		/// <summary>The user still logged in on the machine <paramref name="machineId"/>.</summary>
		public static bool TryGetKeepLoggedInUser(string? machineId, [NotNullWhen(true)] out UserEntry? user) =>
			(user = UserProjection.Instance.GetLoggedInUser(machineId)) != null;
	}

	/// <summary>The logged-in user's page: name and roles and, when <paramref name="canChangePassword"/>, a form to change the own password.</summary>
	public class LoggedInUserController(bool canChangePassword)
	{
		readonly PasswordField OldPassword = new(), NewPassword = new(), RepeatPassword = new();
		string? Message, Error;

		public VNode Render()
		{
			var user = UserProjection.CurrentUser;
			if (user == null) return Text(T.Tr("Not logged in", "Nicht angemeldet"));
			return Div(Styles.Screen,
				Element("h2", Styles.Title, user.Name),
				user.FullName == null ? null : Text(user.FullName),
				user is UserProjection.DebugAdminEntry ? Text(T.Tr("Runs without login and has every permission.", "Läuft ohne Anmeldung und hat alle Berechtigungen."), Styles.Hint)
					: Row(Text(Texts.Roles, BasicStyles.Label), Text(string.Join(", ", user.Roles.Where(r => !r.IsClosed).Select(r => r.Name)))),
				!canChangePassword || user.UserID.IsEmpty ? null : Div(BasicStyles.Card,
					Element("h3", T.ChangePassword),
					OldPassword.Render(T.Tr("Current password", "Aktuelles Passwort")),
					NewPassword.Render(T.Tr("New password", "Neues Passwort")),
					RepeatPassword.Render(T.RepeatPassword),
					Error == null ? null : Text(Error, BasicStyles.ErrorText),
					Message == null ? null : Text(Message),
					Button(T.ChangePassword, () => ChangePassword(user))));
		}

		void ChangePassword(UserEntry user)
		{
			var command = new ChangeOwnUserPassword(user.UserID, OldPassword.Value ?? "", NewPassword.Value ?? "", RepeatPassword.Value ?? "");
			(Message, Error) = (null, null);
			if (new CommandAction(command, e => Error = e.Message).Execute()) Message = T.Tr("The password has been changed.", "Das Passwort wurde geändert.");
			foreach (var f in new[] { OldPassword, NewPassword, RepeatPassword }) f.Reset();
		}
	}
}
