namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

/// <summary>What a self-scheduling link lets the customer do: change the appointment, redeem a voucher for one, or only pay the rest.</summary>
public enum SelfSchedulingType
{
	ChangeAppointment,
	VoucherRedemption,
	PaymentOnly,
}
