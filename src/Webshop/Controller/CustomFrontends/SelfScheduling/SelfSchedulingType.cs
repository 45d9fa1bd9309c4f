namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

/// <summary>What a self-scheduling link lets the customer do: change the appointment, pay what is left, or redeem a voucher.</summary>
public enum SelfSchedulingType
{
	ChangeAppointment,
	/// <summary>
	/// Keeps voucher items in the item list and shows the whole order rather than only the voucher.
	/// </summary>
	PaymentOnly,
	VoucherRedemption,
}
