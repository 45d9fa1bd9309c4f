using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string OrderSourceUnknown => InternationalString.T("Unknown source or stock handling of the order", "Unbekannte Herkunft oder Lagerbehandlung der Bestellung");
	public static string ShippingMethodShipping => InternationalString.T("Shipping", "Versand");
	public static string ShippingMethodDelivery => InternationalString.T("Delivery", "Lieferung");
	public static string ShippingMethodDispatch => InternationalString.T("Dispatch", "Zustellung");
	public static string ShippingMethodCustomer => InternationalString.T("Pick-up by the customer", "Abholung durch den Kunden");
	public static string ShippingMethodOrganizer => InternationalString.T("Handed over by the organizer", "Übergabe durch den Veranstalter");
}
