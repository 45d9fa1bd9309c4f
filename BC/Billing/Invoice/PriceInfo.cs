using System.Globalization;
using BC.Billing.ProductCatalog;

namespace BC.Billing.Invoice;

/// <summary>A price as it is charged: net and gross amount; the tax is their difference. <paramref name="TaxRate"/>: the tax rate it was made with (a fraction), none: worked out from the amounts.</summary>
public record PriceInfo(decimal NetAmount, decimal GrossAmount, decimal? TaxRate = null)
{
	public static PriceInfo Zero => new(0, 0);

	/// <summary>The tax in money.</summary>
	public decimal VatAmount => GrossAmount - NetAmount;

	/// <summary>The tax rate as a fraction (0.19 for 19 %): the one the price was made with, else worked out from the amounts; 0 without tax.</summary>
	public decimal VatPercent => TaxRate ?? (NetAmount == 0 ? 0 : Math.Round(VatAmount / NetAmount, 4, MidpointRounding.AwayFromZero));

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
	public static PriceInfo FromGross(decimal gross, decimal vatPercent = 0) => new(MoneyRounding(gross / (1 + vatPercent)), gross, vatPercent);

	/// <summary>The price whose net amount is <paramref name="net"/> under the tax rate <paramref name="vatPercent"/> (a fraction).</summary>
	public static PriceInfo FromNet(decimal net, decimal vatPercent = 0) => new(net, MoneyRounding(net * (1 + vatPercent)), vatPercent);

	/// <summary>A product's price as it is charged today.</summary>
	public static PriceInfo FromProductPrice(ProductPrice price) => price?.GetCurrentPrice() ?? Zero;

	public static PriceInfo operator +(PriceInfo a, PriceInfo b) => new((a?.NetAmount ?? 0) + (b?.NetAmount ?? 0), (a?.GrossAmount ?? 0) + (b?.GrossAmount ?? 0), SharedRate(a, b));
	public static PriceInfo operator -(PriceInfo a, PriceInfo b) => new((a?.NetAmount ?? 0) - (b?.NetAmount ?? 0), (a?.GrossAmount ?? 0) - (b?.GrossAmount ?? 0), SharedRate(a, b));
	public static PriceInfo operator *(PriceInfo a, decimal factor) => new(MoneyRounding(a.NetAmount * factor), MoneyRounding(a.GrossAmount * factor), a.TaxRate);
	public static PriceInfo operator *(PriceInfo a, int factor) => a * (decimal)factor;

	/// <summary>The tax rate both prices share; a price without net amount (as <see cref="Zero"/>) shares any; none if they differ.</summary>
	static decimal? SharedRate(PriceInfo a, PriceInfo b) => (a?.NetAmount ?? 0) == 0 ? b?.TaxRate : (b?.NetAmount ?? 0) == 0 || a.TaxRate == b.TaxRate ? a.TaxRate : null;
}

public static class PriceInfoExtensions
{
	/// <summary>The sum of prices, net and gross.</summary>
	public static PriceInfo Sum(this IEnumerable<PriceInfo> prices) => prices.Aggregate(PriceInfo.Zero, (sum, p) => sum + p);
}
