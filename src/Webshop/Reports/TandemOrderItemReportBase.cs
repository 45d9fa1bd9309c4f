/*
 * Extends per-item report data for tandem items. The constructor resolves the tandem cast, its
 * tandem info and a blocked-email check on the order contact once. The jumper contact, camera
 * package name and order tags are derived on demand.
 */
using System.Linq;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Tag;

namespace MainApp.Webshop.Reports;

internal abstract class TandemOrderItemReportBase : OrderItemReportBase
{
	public BaseTandemOrderItem Tandem { get; }

	public BC.OrderItems.TandemInfo TandemInfo { get; }

	public bool IsBlockedEmailAddress { get; }

	public ContactInfo JumperContact
	{
		get
		{
			// Uses the order contact when the tandem has no contact, or when both its first and
			// last names are blank.
			if (Tandem.Contact != null && (!string.IsNullOrWhiteSpace(Tandem.Contact.FirstName) || !string.IsNullOrWhiteSpace(Tandem.Contact.LastName)))
			{
				return Tandem.Contact;
			}
			return Contact;
		}
	}

	public TandemOrderItemReportBase(OrderEntry orderEntry, OrderItemEntry orderItemEntry)
		: base(orderEntry, orderItemEntry)
	{
		// Throws InvalidCastException when the item is not a tandem item.
		Tandem = (BaseTandemOrderItem)orderItemEntry.OrderItem;
		TandemInfo = Tandem.TandemInfo;
		IsBlockedEmailAddress = ACL.ES.Projection<BC.Webshop.Email.EmailProjection>.Instance.IsBlockedEmailAddress(Contact.EMail);
	}

	public string GetCamString()
	{
		return TandemInfo.CameraPackage.PackageName;
	}

	public string GetTags()
	{
		// If the order has no tag entry, this gives an empty string. Otherwise the tag names are
		// comma-separated.
		return string.Join(", ", ACL.ES.Projection<TagProjection>.Instance[Order.OrderID]?.Select((TagEntry t) => t.Info.Name) ?? Enumerable.Empty<string>());
	}
}
