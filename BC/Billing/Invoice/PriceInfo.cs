using System.Globalization;
using BC.Billing.ProductCatalog;

namespace BC.Billing.Invoice;

/// <summary>A price as it is charged: net and gross amount; the tax is their difference.</summary>
public record PriceInfo(decimal NetAmount, decimal GrossAmount)
{
	public static PriceInfo Zero => new(0, 0);

	/// <summary>The tax in money.</summary>
	public decimal VatAmount => GrossAmount - NetAmount;

	/// <summary>The tax rate as a fraction of the net amount (0.19 for 19 %), 0 without tax.</summary>
	public decimal VatPercent => NetAmount == 0 ? 0 : Math.Round(VatAmount / NetAmount, 4, MidpointRounding.AwayFromZero);

	/// <summary>Rounds an amount of money to cents, halves away from zero.</summary>
	public static decimal MoneyRounding(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);

	/// <summary>Reads an amount of money as typed (either decimal separator), rounded to cents.</summary>
	public static decimal MoneyRoundingFromString(string text)
	{
		var s = (text ?? "").Trim().Replace(" ", "");
		if (s.Contains(',') && !s.Contains('.')) s = s.Replace(',', '.');
		else s = s.Replace(",", "");
		return MoneyRounding(decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture));
	}

	/// <summary>The price whose gross amount is <paramref name="gross"/> under the tax rate <paramref name="vatPercent"/> (a fraction).</summary>
	public static PriceInfo FromGross(decimal gross, decimal vatPercent = 0) => new(MoneyRounding(gross / (1 + vatPercent)), gross);

	/// <summary>The price whose net amount is <paramref name="net"/> under the tax rate <paramref name="vatPercent"/> (a fraction).</summary>
	public static PriceInfo FromNet(decimal net, decimal vatPercent = 0) => new(net, MoneyRounding(net * (1 + vatPercent)));

	/// <summary>A product's price as it is charged today.</summary>
	public static PriceInfo FromProductPrice(ProductPrice price) => price?.GetCurrentPrice() ?? Zero;

	public static PriceInfo operator +(PriceInfo a, PriceInfo b) => new((a?.NetAmount ?? 0) + (b?.NetAmount ?? 0), (a?.GrossAmount ?? 0) + (b?.GrossAmount ?? 0));
	public static PriceInfo operator -(PriceInfo a, PriceInfo b) => new((a?.NetAmount ?? 0) - (b?.NetAmount ?? 0), (a?.GrossAmount ?? 0) - (b?.GrossAmount ?? 0));
	public static PriceInfo operator *(PriceInfo a, decimal factor) => new(MoneyRounding(a.NetAmount * factor), MoneyRounding(a.GrossAmount * factor));
	public static PriceInfo operator *(PriceInfo a, int factor) => a * (decimal)factor;
}

public static class PriceInfoExtensions
{
	/// <summary>The sum of prices, net and gross.</summary>
	public static PriceInfo Sum(this IEnumerable<PriceInfo> prices) => prices.Aggregate(PriceInfo.Zero, (sum, p) => sum + p);
}
