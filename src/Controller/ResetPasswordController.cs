/*
 * Lets someone who holds an email address and a token either reset the password of an existing
 * login or create a login for a person who has none. Persons whose email addresses match the email
 * case-insensitively are listed. A single match is preselected; with several, a checkbox per
 * person sets both the person and user ID fields together. The field validators depend on each
 * other and are silenced while HideErrors is set. Apply checks the form, then sends either a
 * token-based password change or a batch that registers a new user and assigns it to the person,
 * and success switches Render to a configured message.
 */
using ACL.ContextComponents.UserManagement.BC;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.Person;
using BC.Person;
using BC.Person.Command;
using BC.Webshop;
using BC.Webshop.Config;
using static MainApp.Webshop.Controller.CustomFrontends.FrontendForms;
using ACL.MQ;

namespace MainApp.Controller
{
    internal class ResetPasswordController : Form
    {
        /// <summary>
        /// When this is null or whitespace, Render returns null and nothing is shown.
        /// </summary>
        private readonly string? Email;
        private readonly string Token;
        private readonly EditField<string?> Username;
        private readonly EditField<string?> Password;
        private readonly EditField<string?> RepeatPassword;
        private readonly EditField<AggregateID<User>> UserIDField;
        private readonly EditField<AggregateID<Person>> PersonIDField;

        /// <summary>
        /// Both ID validators use this message, so the selection area shows it only once after
        /// Distinct.
        /// </summary>
        private static readonly InternationalString SelectPersonOrUser = InternationalString.T("Please select one of the accounts", "Bitte einen der Accounts auswählen");

        /// <summary>
        /// Only the success callback of the command built in Apply sets this.
        /// </summary>
        private bool ResetSuccessFull = false;
        /// <summary>
        /// Holds the username-taken message from Apply; a later Apply that passes validation clears
        /// it.
        /// </summary>
        private string? Error = null;

        public ResetPasswordController(string? email, string token) : base(false)
        {
            Email = email;
            Token = token;

            Username = new(() => null, s => s, GetUserNameErroneousState);
            Password = new(() => null, s => s, GetPasswordLengthErroneousState);
            RepeatPassword = new(() => null, s => s, GetSamePasswordErroneousSate);
            UserIDField = new(() => default, null, GetUserErroneousState);
            PersonIDField = new(() => default, null, GetPersonErroneousState);
        }

        private ErroneousState GetUserNameErroneousState(string? s)
        {
            // The username only matters when a new login is created. Once a user ID is selected,
            // the existing login keeps its name and this field is never flagged.
            return HideErrors || UserIDField.Value != default
                ? ErroneousState.False
                : ErroneousState.NoWhiteSpaceString(s);
        }

        private ErroneousState GetPersonErroneousState(AggregateID<Person> id)
        {
            // The two ID checks mirror each other and fail only when neither ID is set. Example: a
            // person without a login is selected, so PersonID is set and UserID is default, and
            // neither field reports an error.
            return id == default && UserIDField.Value == default
                ? new ErroneousState(true, SelectPersonOrUser)
                : ErroneousState.False;
        }

        private ErroneousState GetUserErroneousState(AggregateID<User> id)
        {
            return id == default && PersonIDField.Value == default
                ? new ErroneousState(true, SelectPersonOrUser)
                : ErroneousState.False;
        }

        private ErroneousState GetPasswordLengthErroneousState(string? s)
        {
            const int minLength = 8;
            // Tests the field's current Password.Value rather than the argument. Example: a
            // 7-character password fails and an 8-character one passes.
            return Password.Value != null && Password.Value.Length >= minLength || HideErrors ? ErroneousState.False : new(true, InternationalString.T($"Password needs to be at least {minLength} characters long", $"Password muss mindestens {minLength} Zeichen lang sein"));
        }

        private ErroneousState GetSamePasswordErroneousSate(string? s)
        {
            // Uses an ordinal comparison, so two null values count as matching.
            return string.Equals(s, Password.Value) || HideErrors
                ? ErroneousState.False
                : new(true, InternationalString.T("Passwords don't match", "Passwörter stimmen nicht überein"));
        }

        public VNode? Render()
        {
            if (string.IsNullOrWhiteSpace(Email))
                return null;

            // A chosen person with no user ID means a login will be created, which changes the
            // title, the username field and the success text.
            bool isNewLogin = PersonIDField.Value != default && UserIDField.Value == default;

            InternationalString title = isNewLogin
                ? InternationalString.T("Create login", "Login erstellen")
                : T.ChangePassword;

            if (ResetSuccessFull)
            {
                FrontEndTextConfigInfo textCfg = Projections.Config.FrontEndTextConfig;
                // Both success messages come from frontend text configuration, one for each path,
                // and may be null.
                LocalizableString? message = isNewLogin ? textCfg[FrontEndTextType.ResetPasswordClaimLoginDone] : textCfg[FrontEndTextType.ResetPasswordSuccessFull];
                return DOM.H3(message, Styles.MaxWMd & Styles.WFull);
            }

            // The username field is part of the form only on the new-login path.
            return DOM.Div(DOM.H2(Translation.ResetPassword),
                RenderSelection(),
                !isNewLogin ? null : Username.Render(InternationalString.T("New login name", "Neuer Benutzername")),
                Password.Render(Translation.Password).WithPassword(),
                RepeatPassword.Render(T.RepeatPassword).WithPassword(),
                DOM.Row(Styles.ItemsBaseline & Styles.GapX2,
                    DOM.Button(title, DOM.ButtonType.Primary, Apply),
                    DOM.Text(Error, Styles.RedText & BasicStyles.TextOverflowMultiLine)
                )
            );
        }

        private VNode RenderSelection()
        {
            // Every render scans all persons and compares every address against Email.
            PersonProjection.PersonEntry[] matchingPersons = Projections.Person.Where(p => p.EmailAddresses.Any(e => string.Equals(e.Info.Address, Email, StringComparison.OrdinalIgnoreCase))).ToArray();

            // A single match is reassigned on every render, so with one match the selection cannot
            // be cleared.
            if (matchingPersons.Length == 1)
            {
                PersonIDField.Value = matchingPersons[0].PersonID;
                UserIDField.Value = matchingPersons[0].UserID;
            }

            // With nothing selected, both fields carry the same message.
            string?[] errors = [UserIDField.ErrorText, PersonIDField.ErrorText];

            return DOM.Col(Styles.MT4,
                    DOM.Fragment(matchingPersons.Select(personEntry =>
                    {
                        // For a person without a login, userText is null, and the concatenation
                        // below leaves only the name and a trailing space.
                        string? userText = personEntry.UserID == default ? null : $"{InternationalString.T("Login name", "Benutzername")}: {Projections.User[personEntry.UserID]?.Name}";
                        // A checkbox appears only when there are two or more matches.
                        return DOM.Row(Styles.ItemsCenter & Styles.GapX1 & Styles.W80 & Styles.ML2,
                            matchingPersons.Length < 2 ? null : DOM.CheckBox("", () => PersonIDField.Value == personEntry.PersonID, state => {
                                // Ticking copies both IDs from this entry and unticking clears
                                // both, so at most one entry stays selected.
                                UserIDField.Value = state ? personEntry.UserID : default;
                                PersonIDField.Value = state ? personEntry.PersonID : default;
                            }),
                            DOM.Text(personEntry.NickLastName + " " + userText, Styles.TextLg & Styles.FontSemiBold & Styles.WFull)
                        );
                    })),
                    DOM.Row(Styles.GapX2,
                        DOM.Fragment(errors.Distinct().Select(e => DOM.Text(e, Styles.RedText)))));
        }

        private CommandAction? Apply()
        {
            // The error and ID checks below read the state left by ApplyForm.
            ApplyForm();

            // HasErrors alone can miss a blank selection while HideErrors is set, so the IDs are
            // checked directly as well.
            if (HasErrors || UserIDField.Value == default && PersonIDField.Value == default)
                return null;

            Error = null;
            List<IAggregateCommand> commands = [];
            // An existing login is changed with the token, and the one-hour span is sent along
            // with the command.
            if (UserIDField.Value != default)
                commands.Add(new ChangeOwnUserPasswordWithToken(UserIDField.Value, Password.Value!, RepeatPassword.Value!, Token, TimeSpan.FromHours(1)));
            else
            {
                // If the name is taken, the message is shown and no commands are sent.
                if (ContactOrAccountForm.UserExists(Username.Value, out InternationalString error))
                {
                    Error = error;
                    return null;
                }

                // The ID is created up front so that both batched commands refer to the same new
                // user.
                AggregateID<User> newUserID = AggregateID<User>.Create();

                commands.Add(new ACL.ContextComponents.UserManagement.BC.User.Command.SelfRegisterUser(newUserID, Username.Value!, Password.Value!, RepeatPassword.Value!, null, null));
                commands.Add(new SelfAssignLogin(PersonIDField.Value, newUserID));
            }

            // Both commands go out as one batch, and only the success callback switches the view.
            return new CommandAction(new BatchCommand(commands.ToArray()), null, () => ResetSuccessFull = true);
        }
    }
}
