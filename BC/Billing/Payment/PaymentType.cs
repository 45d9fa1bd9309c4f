namespace BC.Billing.Payment
{
	/// <summary>The ways staff record a payment taken by hand (None = not chosen, Empty = no payment method).</summary>
	public enum ManualPaymentHandlingType
	{
		None,
		Empty,
		Cash,
		TransferToCashRegister,
		VoucherRedemption
	}

	/// <summary>The ways a payment runs through the payment provider or the shop (None = not chosen).</summary>
	public enum EnginePaymentHandlingType
	{
		None,
		PaymentEngine,
		OnlinePaymentCreditCard,
		OnlinePaymentPayPal,
		Cash,
		Invoice,
		Voucher,
		VoucherCode,
		ExternalService
	}

	/// <summary>A way to pay, as a fee is set for it: cash, a manual or an engine payment type.</summary>
	public interface IPaymentType { }

	public record CashPayment : IPaymentType;
	public record ManualPaymentType(ManualPaymentHandlingType Type) : IPaymentType;
	public record EnginePaymentType(EnginePaymentHandlingType Type) : IPaymentType;

	/// <summary>
	/// The fee for paying an amount with <see cref="PaymentType"/>: <see cref="Flat"/> plus <see cref="Percent"/> (a fraction)
	/// of the amount, for amounts from <see cref="StartsAt"/> up to <see cref="EndsAt"/> (0 = no upper limit).
	/// </summary>
	public record PaymentFee(IPaymentType PaymentType, decimal Flat, decimal Percent, decimal StartsAt, decimal EndsAt)
	{
		public decimal GetFeeAmount(decimal amount) =>
			amount < StartsAt || EndsAt > 0 && amount > EndsAt
				? 0
				: Math.Round(Flat + amount * Percent, 2, MidpointRounding.AwayFromZero);
	}
}
