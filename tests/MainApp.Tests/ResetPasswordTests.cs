/*
 * Tests password reset for a user whose login is assigned to a person. One test opens the reset
 * page with a token made for the person's e-mail. The other asks for a reset from the shop login
 * form and follows the link in the mail it produces. Each test starts with Anna, which opens the
 * store with users and registers the user, the person and the link between them that the pages
 * look up.
 */
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.BC.User.Command;
using ACL.ES;
using ACL.Sys;
using BC.Person;
using BC.Person.Command;
using BC.Webshop;
using BC.Billing.Order;
using MainApp.Controller;
using System.Text.RegularExpressions;
using ACL.Net;
using ACL.UI.Manager;
using BC.Message.Template;
using BC.Webshop.Email;
using MainApp.Webshop.CustomEmailAndPDF;
using AccountForm = MainApp.Webshop.Controller.CustomFrontends.FrontendForms.ContactOrAccountForm;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class ResetPasswordTests
{
	[Fact]
	public void ResetLink_ChangesThePasswordOnce_ShortPasswordRefused_AfterRestart()
	{
		using var store = new TestStore();
		var userID = Anna(store);
		// The token is made for the e-mail address, which reaches Anna through her person.
		var token = TokenHelper.CreateToken("anna@example.org");
		var page = new ResetPasswordController("anna@example.org", token);
		var render = () => page.Render()!;

		// The page finds the person behind the e-mail and shows her last name.
		Assert.True(Shows(render(), "Berg"));
		Type(render, "Password", "short");
		Type(render, "Repeat password", "short");
		Click(render, "Change password");
		Assert.True(Shows(render(), "at least 8 characters"));
		// The refused password is not stored.
		Assert.False(UserProjection.Instance.CheckPassword(userID, "short"));

		Type(render, "Password", "newsecret1");
		Type(render, "Repeat password", "newsecret1");
		Click(render, "Change password");
		// The form is gone after a successful change.
		Assert.False(Shows(render(), "Change password"));
		store.OpenWithUsers();
		// Opening again with users shows the new password was stored.
		Assert.True(UserProjection.Instance.CheckPassword(userID, "newsecret1"));
		// Sending the same token again is rejected, so each token changes the password only once.
		Assert.Throws<CommandRejectedException>(() => ACL.UI.Manager.Application.Bus.Send(new ChangeOwnUserPasswordWithToken(userID, "another12", "another12", token, TimeSpan.FromHours(1))));
	}

	[Fact]
	public void ShopLogin_ResetPassword_MailsALinkThatOpensTheResetPage()
	{
		using var store = new TestStore();
		Anna(store);
		SelfServiceLinkTests.LinkTemplate(MessageKind.ForgotPassword);
		_ = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?ticketbooking") }));
		var form = new AccountForm(AccountForm.FormType.Login);
		var render = () => form.Render();

		// The first click opens the e-mail field, and the second sends the request.
		Click(render, "Reset password");
		Type(render, "E-mail", "anna@example.org");
		Click(render, "Reset password");
		var mail = EmailPdfBuilder.BuildMail(Assert.Single(EmailProjection.Instance).Info, false)!;
		Assert.Equal("anna@example.org", mail.Recipient);
		// Group 1 is the page path and group 2 its query, which together open that page in a new
		// session.
		var link = Regex.Match(mail.TextBody, @"/(resetPassword)(\?id=\S+)").Groups;
		var page = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/" + link[1].Value, Arguments = new Arguments(link[2].Value) }));
		Assert.Contains("Berg", page.RenderBody());
	}

	/// <summary>Anna Berg's person with her login "anna" (password "oldsecret"), in the store as the program opens it.</summary>
	static AggregateID<User> Anna(TestStore store)
	{
		var bus = store.OpenWithUsers();
		var userID = AggregateID<User>.Create();
		bus.Send(new RegisterUser(userID, "anna", "oldsecret", "oldsecret", []));
		var personID = AggregateID<Person>.Create();
		bus.Send(new RegisterPersonFromContact(personID, ContactInfo.Default(Languages.en) with { FirstName = "Anna", LastName = "Berg", EMail = "anna@example.org" }));
		bus.Send(new AssignLogin(personID, userID));
		return userID;
	}
}
