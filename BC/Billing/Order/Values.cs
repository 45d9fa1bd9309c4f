using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Modification;

namespace BC.Billing.Order;

/// <summary>One named part of a price, e.g. the base price and a surcharge.</summary>
public record PriceItem
{
	public PriceItem(LocalizableString title, PriceInfo priceInfo)
	{
		Title = title;
		PriceInfo = priceInfo;
	}

	public LocalizableString Title { get; init; }
	public PriceInfo PriceInfo { get; init; }
}

/// <summary>What an order item costs in all: <see cref="Amount"/> with its discounts and fees; <see cref="SubAmounts"/> are its parts, if it has any.</summary>
public interface IValueInfo
{
	PriceInfo Amount { get; }
	PriceItem[] SubAmounts { get; }
	bool IsManuallyPriced { get; }

	/// <summary>The value of <paramref name="quantity"/> pieces at this value each; <paramref name="quantityInfo"/> keeps the single piece.</summary>
	IValueInfo ApplyQuantity(int quantity, out IntegerQuantityInfo quantityInfo);
}

public abstract record BaseValueInfo : IValueInfo
{
	public abstract PriceInfo Amount { get; init; }
	public PriceItem[] SubAmounts { get; init; }
	public bool IsManuallyPriced { get; init; }

	public IValueInfo ApplyQuantity(int quantity, out IntegerQuantityInfo quantityInfo)
	{
		quantityInfo = new IntegerQuantityInfo(quantity, Amount);
		return Multiply(quantity);
	}

	protected abstract IValueInfo Multiply(int quantity);

	/// <summary>A value of one amount, with the discounts and fees <paramref name="alterations"/> if there are any.</summary>
	public static IValueInfo CreateInfo(PriceInfo amount, AlterationItem[] alterations, bool isManuallyPriced = false)
		=> alterations is { Length: > 0 }
			? new ModifyableValueInfo(amount, alterations, isManuallyPriced)
			: new ValueInfo(amount, isManuallyPriced);

	/// <summary>A value made of parts, with the discounts and fees <paramref name="alterations"/> if there are any.</summary>
	public static IValueInfo CreateInfo(PriceItem[] subAmounts, AlterationItem[] alterations)
		=> alterations is { Length: > 0 }
			? new ModifyableValueInfo(subAmounts.Select(s => s.PriceInfo).Sum(), alterations, false) { SubAmounts = subAmounts }
			: new ValueInfo(subAmounts);
}

/// <summary>A plain value: an amount, or the sum of its parts.</summary>
public record ValueInfo : BaseValueInfo
{
	public static ValueInfo Default => new(PriceInfo.Zero, true);

	public override PriceInfo Amount { get; init; }

	[Newtonsoft.Json.JsonConstructor]
	public ValueInfo(PriceInfo amount, bool isManuallyPriced = false)
	{
		Amount = amount ?? PriceInfo.Zero;
		IsManuallyPriced = isManuallyPriced;
	}

	public ValueInfo(params PriceItem[] subAmounts) : this(subAmounts.Select(s => s.PriceInfo).Sum()) => SubAmounts = subAmounts;

	protected override IValueInfo Multiply(int quantity) => this with
	{
		Amount = Amount * quantity,
		SubAmounts = SubAmounts?.Select(s => s with { PriceInfo = s.PriceInfo * quantity }).ToArray()
	};
}

/// <summary>An original amount changed by discounts and fees (<see cref="Modifiers"/>); <see cref="Amount"/> is what is charged.</summary>
public record ModifyableValueInfo : BaseValueInfo
{
	public PriceInfo OriginalAmount { get; init; }
	public AlterationItem[] Modifiers { get; init; }

	[Newtonsoft.Json.JsonConstructor]
	public ModifyableValueInfo(PriceInfo originalAmount, AlterationItem[] modifiers, bool isManuallyPriced = false)
	{
		OriginalAmount = originalAmount ?? PriceInfo.Zero;
		Modifiers = modifiers ?? [];
		IsManuallyPriced = isManuallyPriced;
	}

	/// <summary>The sum of <paramref name="subAmounts"/>, changed by <paramref name="modifiers"/>.</summary>
	public ModifyableValueInfo(PriceItem[] subAmounts, AlterationItem[] modifiers) : this(subAmounts.Select(s => s.PriceInfo).Sum(), modifiers) => SubAmounts = subAmounts;

	/// <summary>The original amount with every fee added and every discount taken off, never below zero; the tax rate stays.</summary>
	public override PriceInfo Amount
	{
		get => Modify(OriginalAmount, Modifiers);
		init { }
	}

	protected override IValueInfo Multiply(int quantity) => this with
	{
		OriginalAmount = OriginalAmount * quantity,
		SubAmounts = SubAmounts?.Select(s => s with { PriceInfo = s.PriceInfo * quantity }).ToArray(),
		Modifiers = Modifiers.Select(m => m.Alteration is AbsoluteAlteration a ? m with { Alteration = a with { AlterationValue = a.AlterationValue * quantity } } : m).ToArray()
	};

	static PriceInfo Modify(PriceInfo original, AlterationItem[] modifiers)
	{
		var gross = original.GrossAmount;
		foreach (var modifier in modifiers ?? [])
		{
			var alteration = modifier.Alteration;
			var change = alteration is RelativeAlteration ? original.GrossAmount * alteration.AlterationValue : alteration.AlterationValue;
			gross += alteration.ModificationType == ModificationType.Fee ? change : -change;
		}
		gross = PriceInfo.MoneyRounding(Math.Max(gross, 0));
		return PriceInfo.FromGross(gross, original.VatPercent);
	}
}

/// <summary>How many pieces an item has, and what one piece costs.</summary>
public record IntegerQuantityInfo(int Quantity, PriceInfo SingleItemAmount)
{
	public static IntegerQuantityInfo Default => new(1, PriceInfo.Zero);
}

/// <summary>A chosen option of a product (e.g. video as download) and its surcharge.</summary>
public record Characteristic(Guid ID, LocalizableString Title, LocalizableString SurchargeTitle, PriceInfo Amount);

public record CharacteristicsInfo(Characteristic[] Characteristics)
{
	public CharacteristicsInfo() : this((Characteristic[])null) { }
}

/// <summary>The code printed on a ticket or voucher; empty until the order gives it one.</summary>
public record CodeInfo(string Code)
{
	public static CodeInfo Default => new((string)null);
	public bool IsEmpty => string.IsNullOrEmpty(Code);
}

/// <summary>A voucher: its code, until when it can be redeemed, when it was redeemed, for whom, and a message.</summary>
public record VoucherInfo(CodeInfo Code, DateOnly Expiry, DateOnly Redemption, ContactInfo Recipient, string VoucherMessage)
{
	public static VoucherInfo Default => new(CodeInfo.Default, default, default, null, null);
}
