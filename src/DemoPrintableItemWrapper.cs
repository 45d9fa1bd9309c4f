/*
 * Supplies fixed sample values for a single tandem ticket or voucher, so a template can be
 * previewed without an order. The constructor picks the voucher or ticket values, and the
 * remaining properties are derived from them.
 */
using ACL.Sys;

using BC.Billing.Invoice;

namespace MainApp;

/// <summary>A made-up tandem ticket or voucher for the template preview (<see cref="DemoMessageWrapper"/>).</summary>
public class DemoPrintableItemWrapper : IPrintableItemWrapper
{
	/// <summary>
	/// Kept for Is, which always matches TandemBooking and then either TandemVoucher or
	/// TandemTicket by this flag, ignoring case.
	/// </summary>
	readonly bool IsVoucher;

	public string InvoiceNumber => "1234567";
	public string Text { get; }
	public string Title => Text;
	public string Recipient { get; }
	public bool HasRecipient => !string.IsNullOrWhiteSpace(Recipient);
	public string Quantity => "1";
	public AmountWrapper Amount { get; }
	public AmountWrapper SingleAmount => Amount;
	public string? Code { get; }
	public string? Appointment { get; }
	public bool HasAppointment => Appointment != null;
	public string? Message { get; }
	public bool HasMessage => !string.IsNullOrWhiteSpace(Message);
	public DateOnly ExpirationDate { get; }
	public bool ShowExpiration => ExpirationDate != default;

	public DemoPrintableItemWrapper(string name, decimal gross, bool isVoucher)
	{
		IsVoucher = isVoucher;
		Recipient = name;
		Amount = new AmountWrapper(PriceInfo.FromGross(gross, 0.1M));
		Text = isVoucher ? (string)InternationalString.T("Tandem voucher", "Tandemgutschein") : "Tandemticket";
		Code = isVoucher ? "ABCD-1234" : null;
		Message = isVoucher ? "Happy birthday!" : null;
		// A voucher expires one year from today and has no appointment. A ticket keeps the default
		// date, so ShowExpiration is false, and gets an appointment seven days ahead.
		ExpirationDate = isVoucher ? Time.Today.AddYears(1) : default;
		Appointment = isVoucher ? null : new LocalDateTime(Time.Today.AddDays(7), Time.NowTime.AddHours(4)).ToString("g");
	}

	public string GetAttachmentUrl(string name) => AttachementHelper.GetAttachmentUrl(name);

	/// <summary>A tandem booking, and a tandem voucher or ticket as made.</summary>
	public bool Is(string typeString) =>
		string.Equals(typeString, "TandemBooking", StringComparison.OrdinalIgnoreCase)
		|| string.Equals(typeString, IsVoucher ? "TandemVoucher" : "TandemTicket", StringComparison.OrdinalIgnoreCase);
}
