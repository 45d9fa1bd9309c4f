using BC.Billing.Order;

namespace MainApp.Webshop.Controller.CustomFrontends;

/// <summary>A form that asks for the contact of an order (backend booking, shop checkout).</summary>
public interface IContactForm
{
	/// <summary>
	/// Returns the order contact taken from this form.
	/// </summary>
	OrderContactInfo GetContact();
}
