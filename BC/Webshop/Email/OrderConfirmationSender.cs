using ACL.ES;
using BC.Billing.Order;
using BC.Billing.Order.Event;
using BC.Message.Template;
using BC.Webshop.Config;
using BC.Webshop.Email.Command;

namespace BC.Webshop.Email
{
	/// <summary>
	/// Sends the order confirmation when an order is placed, where the webshop's e-mail settings want it then
	/// (<see cref="OrderConfirmationSendingType.OnOrder"/>): the confirmation template of the first location (as the PDFs and the shop's
	/// voucher messages take theirs), to the order's contact, if the template's e-mail is enabled for where the order was made (the shops'
	/// front ends, else the backend).
	/// </summary>
	class OrderConfirmationSender : Listener
	{
		static void On(OrderSubmitted e)
		{
			var contact = e.Order.Contact;
			if (ConfigProjection.Instance.EmailConfig.OrderConfirmationSendingType != OrderConfirmationSendingType.OnOrder || string.IsNullOrWhiteSpace(contact.EMail)) return;
			var location = Location.LocationProjection.Instance.FirstOrDefault()?.LocationID ?? default; // an order has no appointment yet when it is placed
			var template = MessageTemplateProjection.Instance.GetLocationTemplate(MessageKind.OrderConfirmation, location);
			var fromShop = e.Order.PointOfSale is PointOfSale.Webshop or PointOfSale.FrontendWebshop or PointOfSale.BookingPage or PointOfSale.WebshopSelfScheduling;
			if (template?.Info.Email.Triggers is not { IsDisabled: false } triggers || !(fromShop ? triggers.TriggerFromFrontend : triggers.TriggerFromBackend)) return;
			ACL.UI.Manager.Application.Bus.Send(new SendEmail(AggregateID<Email>.Create(), new AutomaticEmail(template.MessageTemplateID, MessageKind.OrderConfirmation,
				contact.EMail, e.ID, e.OrderItems.Select(i => i.OrderItemID).ToArray(), contact.Language, null)));
		}
	}
}
