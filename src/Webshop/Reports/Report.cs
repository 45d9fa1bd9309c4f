/*
 * Base for downloadable reports. A subclass supplies a name, an extension and the bytes, and
 * GetMimeContent packs them into a file with a MIME type chosen from the extension. It also links
 * tandem tickets and service vouchers to each other, so that related codes can be listed.
 */
using ACL.ES;
using ACL.Net;
using BC;
using BC.Billing.Order;
using BC.OrderItems;

namespace MainApp.Webshop.Reports;

internal abstract class Report
{
	protected abstract string FileName { get; }

	protected abstract string ResultingFileType { get; }

	public IMimeContent GetMimeContent()
	{
		// For example, the name "My Invoices" with type "zip" becomes "my_invoices.zip".
		string fileName = FileName.ToLower().Replace(' ', '_') + "." + ResultingFileType;
		string mimeType = MimeTypeMapper.GetMimeType(fileName);
		byte[] bytes = GetBytes();
		return new MimeContent(bytes, mimeType, fileName);
	}

	protected abstract byte[] GetBytes();

	internal static BC.OrderItems.BaseTandemOrderItem GetRelatedOrderItem(BC.OrderItems.BaseTandemOrderItem tandem)
	{
		BC.OrderItems.BaseTandemOrderItem voucherOfTicket = ((ACL.ES.Projection<OrderProjection>.Instance.GetServiceVoucherByUsedTicket(tandem.OrderItemID))?.OrderItem as BaseTandemOrderItem);
		// If the item is not a service voucher entry, the default ID is looked up instead, and ?.
		// turns a null result into null.
		BC.OrderItems.BaseTandemOrderItem resultingTicket = ((ACL.ES.Projection<OrderProjection>.Instance[ACL.ES.Projection<OrderProjection>.Instance[tandem.OrderItemID] is ServiceVoucherOrderItemEntry serviceVoucherOrderItemEntry ? serviceVoucherOrderItemEntry.ResultingTicket : default(AggregateID<BC.Billing.Order.OrderItem>)])?.OrderItem as BaseTandemOrderItem);
		// A ticket maps to the voucher that was redeemed for it, and a voucher maps to the ticket
		// it produced. Any other tandem type gives null. Both lookups above run whatever the type.
		return tandem switch
		{
			TandemTicketOrderItem => voucherOfTicket, 
			TandemVoucherOrderItem => resultingTicket, 
			_ => null, 
		};
	}

	internal static string GetRelatedCode(BC.OrderItems.BaseTandemOrderItem tandem)
	{
		return GetRelatedOrderItem(tandem)?.GetCode();
	}
}
