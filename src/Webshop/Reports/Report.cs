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
		string fileName = FileName.ToLower().Replace(' ', '_') + "." + ResultingFileType;
		string mimeType = MimeTypeMapper.GetMimeType(fileName);
		byte[] bytes = GetBytes();
		IMimeContent mimeContent = new MimeContent(bytes, mimeType, fileName);
		return mimeContent;
	}

	protected abstract byte[] GetBytes();

	internal static BC.OrderItems.BaseTandemOrderItem GetRelatedOrderItem(BC.OrderItems.BaseTandemOrderItem tandem)
	{
		BC.OrderItems.BaseTandemOrderItem baseTandemOrderItem = ((ACL.ES.Projection<OrderProjection>.Instance.GetServiceVoucherByUsedTicket(((BC.Billing.Order.OrderItem)tandem).OrderItemID) as ServiceVoucherOrderItemEntry)?.OrderItem as BaseTandemOrderItem);
		BC.OrderItems.BaseTandemOrderItem baseTandemOrderItem2 = ((ACL.ES.Projection<OrderProjection>.Instance[ACL.ES.Projection<OrderProjection>.Instance[((BC.Billing.Order.OrderItem)tandem).OrderItemID] is ServiceVoucherOrderItemEntry serviceVoucherOrderItemEntry ? serviceVoucherOrderItemEntry.ResultingTicket : default(AggregateID<BC.Billing.Order.OrderItem>)] as OrderItemEntry)?.OrderItem as BaseTandemOrderItem);
		return tandem switch
		{
			TandemTicketOrderItem => baseTandemOrderItem, 
			TandemVoucherOrderItem => baseTandemOrderItem2, 
			_ => null, 
		};
	}

	internal static string GetRelatedCode(BC.OrderItems.BaseTandemOrderItem tandem)
	{
		return GetRelatedOrderItem(tandem)?.GetCode();
	}
}
