/*
 * Wraps one order and one of its items as the data source for per-item report rows. From them it
 * derives the contact, a paid/unpaid label and one merged comment text. The merged text combines
 * the order remarks, the item remarks and the order's comments from the order projection.
 */
using ACL.ES;
using BC.Billing.Order;
using BC.Webshop;
using System.Collections.Generic;
using System.Linq;

namespace MainApp.Webshop.Reports
{
	internal abstract class OrderItemReportBase
	{
		public OrderEntry Order { get; }

		public OrderItemEntry OrderItem { get; }

		public ContactInfo Contact => Order.Order.Contact;

		public string PaymentState
		{
			get
			{
				// An unpaid amount of zero or less counts as paid, so an overpaid order is also
				// reported as paid.
				if (!(Order.UnpaidAmount <= decimal.Zero))
				{
					return BC.Webshop.Translation.Unpaid;
				}
				return BC.Webshop.Translation.Paid;
			}
		}

		protected OrderItemReportBase(OrderEntry orderEntry, OrderItemEntry orderItemEntry)
		{
			Order = orderEntry;
			OrderItem = orderItemEntry;
		}

		public string GetAllComments()
		{
			// Null or whitespace-only texts are dropped, and the rest are joined one per line. The
			// order is: order remarks, item remarks, then the projection's ordered comments.
			return string.Join("\n", GetAllCommentsInternal().Where((string s) => !string.IsNullOrWhiteSpace(s)));
		}

		private IEnumerable<string> GetAllCommentsInternal()
		{
			yield return Order.Order.Remarks;
			yield return OrderItem.OrderItem.Remarks;
			foreach (BC.Billing.Order.Comment comment in ACL.ES.Projection<BC.Billing.Order.OrderProjection>.Instance.GetOrderedCommentsByID(Order.OrderID))
				yield return comment.Message;
		}
	}
}
