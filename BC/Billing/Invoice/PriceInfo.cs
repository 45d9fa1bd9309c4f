namespace BC.Billing.Invoice;

// Declared by the products work (area 6) for the prices of products; the orders work (area 8) owns this type and
// writes it out (VAT amount and percent, FromGross, Zero...). At the merge its fuller copy replaces this one.
/// <summary>A price as it is charged: net and gross amount.</summary>
public record PriceInfo(decimal NetAmount, decimal GrossAmount)
{
	/// <summary>Rounds an amount of money to cents, halves away from zero.</summary>
	public static decimal MoneyRounding(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);
}
