using ACL.ContextComponents.UserManagement.BC.User.Event;
using ACL.ES;
using ACL.Sys;
using BC.Message.Template;
using BC.Webshop.Email.Command;

namespace BC.Webshop.Email
{
	/// <summary>Mails the reset link that someone asked for in the shop's login to the address (the forgot-password template, carrying <see cref="ResetPasswordInfo"/>).</summary>
	class PasswordResetMailer : Listener
	{
		static void On(PasswordResetRequested e)
		{
			var template = MessageTemplateProjection.Instance[MessageKind.ForgotPassword].FirstOrDefault();
			if (template == null || template.Info.Email.Triggers.IsDisabled || string.IsNullOrWhiteSpace(e.Email)) return;
			ACL.UI.Manager.Application.Bus.Send(new SendEmail(AggregateID<Email>.Create(),
				new AutomaticEmail(template.MessageTemplateID, MessageKind.ForgotPassword, e.Email, default, [], Local.CurrentLanguage, null, new ResetPasswordInfo(e.Email))));
		}
	}
}
