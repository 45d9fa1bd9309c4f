namespace BC.Billing.Invoice;

// Added by the invoices work (area 8), additive, for invoice totals; the orders work may write these out in full.
public partial record PriceInfo
{
	/// <summary>No money.</summary>
	public static PriceInfo Zero { get; } = new(0, 0);

	/// <summary>The tax in this price: gross less net.</summary>
	public decimal VatAmount => GrossAmount - NetAmount;

	/// <summary>A price given by its gross amount and tax rate (a fraction, 0.19 for 19 %); the net amount is rounded to cents.</summary>
	public static PriceInfo FromGross(decimal grossAmount, decimal vatPercent) => new(MoneyRounding(grossAmount / (1 + vatPercent)), grossAmount);

	/// <summary>A price given by its net amount and tax rate (a fraction); the gross amount is rounded to cents.</summary>
	public static PriceInfo FromNet(decimal netAmount, decimal vatPercent) => new(netAmount, MoneyRounding(netAmount * (1 + vatPercent)));
}
