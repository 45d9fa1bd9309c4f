using ACL.ES;
using BC.Billing.Invoice.Event;

namespace BC.Billing.Invoice;

/// <summary>
/// An invoice number range per period (a month, a year): a number is the period's prefix and a running count from 1;
/// the provider learns the numbers given from the issued invoices and reversals, so the next one has no gap and no duplicate.
/// </summary>
public abstract class InvoiceNumberRangeProvider<TSelf> : Projection<TSelf>, IInvoiceNumberProvider where TSelf : InvoiceNumberRangeProvider<TSelf>
{
	readonly Dictionary<string, int> LastNumbers = new();

	/// <summary>The prefix of the range that an invoice of <paramref name="date"/> belongs to.</summary>
	protected abstract string GetPrefix(DateOnly date);

	/// <summary>How many digits the running count has.</summary>
	protected abstract int Digits { get; }

	public string GetNextNumber(DateOnly date)
	{
		var prefix = GetPrefix(date);
		return prefix + (LastNumbers.GetValueOrDefault(prefix) + 1).ToString(new string('0', Digits));
	}

	void On(InvoiceIssued e) => Take(e.Invoice);
	void On(InvoiceReversed e) => Take(e.Invoice);

	void Take(InvoiceInfo info)
	{
		var prefix = GetPrefix(info.Date);
		if (info.Number is { } number && number.StartsWith(prefix) && int.TryParse(number[prefix.Length..], out var count) && count > LastNumbers.GetValueOrDefault(prefix))
			LastNumbers[prefix] = count;
	}
}

/// <summary>Numbers per month: <c>yyyyMM-0001</c>, from 1 again each month.</summary>
public class MonthInvoiceNumberRangeProvider : InvoiceNumberRangeProvider<MonthInvoiceNumberRangeProvider>
{
	protected override string GetPrefix(DateOnly date) => $"{date:yyyyMM}-";
	protected override int Digits => 4;
}

/// <summary>Numbers per year, as the tandem shop (Evtaro) keeps them: <c>yyyy-00001</c>, from 1 again each year.</summary>
public class EvtaroInvoiceNumberRangeProvider : InvoiceNumberRangeProvider<EvtaroInvoiceNumberRangeProvider>
{
	protected override string GetPrefix(DateOnly date) => $"{date:yyyy}-";
	protected override int Digits => 5;
}
