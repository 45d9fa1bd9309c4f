using BC.Billing.Invoice;
using BC.Billing.Modification;

namespace BC.Billing.Order;

public static class AlterationUse
{
	/// <summary><paramref name="amount"/> with this one discount taken off or fee added (a relative one on <paramref name="amount"/>), never below zero; the tax rate stays.</summary>
	public static PriceInfo UseAlteration(this Alteration alteration, PriceInfo amount)
	{
		amount ??= PriceInfo.Zero;
		if (alteration == null) return amount;
		var change = alteration is RelativeAlteration ? amount.GrossAmount * alteration.AlterationValue : alteration.AlterationValue;
		var gross = amount.GrossAmount + (alteration.ModificationType == ModificationType.Fee ? change : -change);
		var rate = amount.NetAmount == 0 ? 0 : amount.GrossAmount / amount.NetAmount - 1;
		return PriceInfo.FromGross(PriceInfo.MoneyRounding(Math.Max(gross, 0)), rate);
	}
}
