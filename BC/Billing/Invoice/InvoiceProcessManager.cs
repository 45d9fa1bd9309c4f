namespace BC.Billing.Invoice;

/// <summary>What issuing and reversing invoices share: the lines of a reversal.</summary>
public abstract class BaseInvoiceProcessManager
{
	/// <summary>The line that cancels <paramref name="item"/>: the same line with negated quantity and total; none for an empty line.</summary>
	public static InvoiceItem? GetReverseItem(InvoiceItem? item) =>
		item is null || item.Quantity == 0 && item.TotalAmount.GrossAmount == 0 && item.TotalAmount.NetAmount == 0
			? null
			: item with { Quantity = -item.Quantity, TotalAmount = new(-item.TotalAmount.NetAmount, -item.TotalAmount.GrossAmount) };
}

/// <summary>Issues and reverses the invoices of orders with the number range the program was started with.</summary>
public class InvoiceProcessManager : BaseInvoiceProcessManager
{
	/// <summary>The invoice number range in force, chosen at start (per month, or per year for the tandem shop).</summary>
	public static IInvoiceNumberProvider StaticNumberProvider { get; set; }
}
