using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice.Command;
using BC.Billing.Invoice.Event;
using BC.Billing.Order;

namespace BC.Billing.Invoice
{
	/// <summary>One line of an invoice: its text, the order item it bills (if any), the single and total price, how many of which unit, and when the service is done.</summary>
	public record InvoiceItem(LocalizableString Text, AggregateID<OrderItem>? OrderItemID, PriceInfo SingleAmount, decimal Quantity, PriceInfo TotalAmount, UnitType UnitType, DateOnly DateOfService);

	/// <summary>An invoice of an order as it is issued: its date, its lines and the number it got from the number range.</summary>
	public record InvoiceInfo(AggregateID<Order.Order> OrderID, DateOnly Date, InvoiceItem[] Items, string Number = null)
	{
		public InvoiceInfo() : this(default, default, null) { }

		/// <summary>The sum of the lines' totals.</summary>
		public PriceInfo GetAmount()
		{
			var totals = (Items ?? []).Where(i => i != null).Select(i => i.TotalAmount).ToArray();
			return new(totals.Sum(t => t.NetAmount), totals.Sum(t => t.GrossAmount));
		}
	}

	/// <summary>Gives the next number of an invoice number range, without gaps or duplicates.</summary>
	public interface IInvoiceNumberProvider
	{
		/// <summary>The next free number of the range that an invoice of <paramref name="date"/> belongs to.</summary>
		string GetNextNumber(DateOnly date);
	}

	/// <summary>
	/// An invoice or a reversal (cancellation invoice) of an order: issued once with the next number of the range; an invoice
	/// can be reversed once, by a reversal of its own that takes the next number as well.
	/// </summary>
	public class Invoice : Aggregate
	{
		bool Exists;

		IEnumerable<IAggregateMessage> Handle(IssueInvoice c)
		{
			Check(!Exists, Tr.InvoiceExists);
			Validate(c.Info, c.NumberProvider);
			yield return new InvoiceIssued(c.ID, c.Info with { Number = c.NumberProvider.GetNextNumber(c.Info.Date) });
		}

		// The reversal is an aggregate of its own (it is printed and listed as the invoices are); whether the reversed
		// invoice exists and was reversed before is read from the invoices of its order, which every issue and reversal updates
		// before the next command is handled.
		IEnumerable<IAggregateMessage> Handle(ReverseInvoice c)
		{
			Check(!Exists, Tr.InvoiceExists);
			var invoices = InvoiceProjection.Instance[c.Info.OrderID];
			var reversed = invoices?[c.ReversedID];
			Check(reversed != null, Tr.InvoiceUnknown);
			Check(!reversed.IsReversion, Tr.ReversalCannotBeReversed);
			Check(invoices.Invoices.All(i => i.ParentID != c.ReversedID), Tr.InvoiceAlreadyReversed);
			Validate(c.Info, c.NumberProvider);
			yield return new InvoiceReversed(c.ID, c.ReversedID, c.Info with { Number = c.NumberProvider.GetNextNumber(c.Info.Date) });
		}

		IEnumerable<IAggregateMessage> Handle(PrintInvoice c)
		{
			Check(Exists, Tr.InvoiceUnknown);
			yield return new InvoicePrinted(c.ID);
		}

		static void Validate(InvoiceInfo info, IInvoiceNumberProvider numberProvider)
		{
			Check(info != null && info.OrderID != default, Tr.InvoiceNeedsOrder);
			Check(info.Items is { Length: > 0 } && info.Items.All(i => i != null), Tr.InvoiceNeedsItems);
			Check(info.Date != default, Tr.InvoiceNeedsDate);
			Check(numberProvider != null, Tr.InvoiceNumberRangeMissing);
		}

		void On(InvoiceIssued e) => Exists = true;
		void On(InvoiceReversed e) => Exists = true;
	}
}

namespace BC.Billing.Invoice.Command
{
	/// <summary>Issues the invoice <see cref="InvoiceInfo"/> with the next number that <paramref name="NumberProvider"/> gives.</summary>
	public record IssueInvoice(AggregateID<Invoice> ID, InvoiceInfo Info, IInvoiceNumberProvider NumberProvider) : AggregateCommand<Invoice>(ID);

	/// <summary>Reverses the invoice <paramref name="ReversedID"/> by the reversal <paramref name="ID"/> with the (negated) lines of <paramref name="Info"/>.</summary>
	public record ReverseInvoice(AggregateID<Invoice> ID, AggregateID<Invoice> ReversedID, InvoiceInfo Info, IInvoiceNumberProvider NumberProvider) : AggregateCommand<Invoice>(ID);

	public record PrintInvoice(AggregateID<Invoice> ID) : AggregateCommand<Invoice>(ID);
}

namespace BC.Billing.Invoice.Event
{
	public record InvoiceIssued(AggregateID<Invoice> ID, InvoiceInfo Invoice) : AggregateEvent<Invoice>(ID);
	public record InvoiceReversed(AggregateID<Invoice> ID, AggregateID<Invoice> ReversedID, InvoiceInfo Invoice) : AggregateEvent<Invoice>(ID);
	public record InvoicePrinted(AggregateID<Invoice> ID) : AggregateEvent<Invoice>(ID);
}
