using ACL.Sys;

namespace BC.Webshop;

// The booking screen's and the message model's strings (integration, group C).
public static partial class Translation
{
	public static InternationalString CreditCard => InternationalString.T("Credit card", "Kreditkarte");
	public static InternationalString TandemJump => InternationalString.T("Tandem jump", "Tandemsprung");
	public static InternationalString TandemVoucher => InternationalString.T("Tandem voucher", "Tandemgutschein");
}

// The webshop downloads' sheets and columns.
public static partial class Translation
{
	public static InternationalString Bookings => InternationalString.T("Bookings", "Buchungen");
	public static InternationalString BookingsWithAppointment => InternationalString.T("Bookings with appointment", "Buchungen mit Termin");
	public static InternationalString BookingsWithoutAppointment => InternationalString.T("Bookings without appointment", "Buchungen ohne Termin");
	public static InternationalString Vouchers => InternationalString.T("Vouchers", "Gutscheine");
	public static InternationalString PurchaseDate => InternationalString.T("Purchase date", "Kaufdatum");
	public static InternationalString BookingTime => InternationalString.T("Booking time", "Buchungszeit");
	public static InternationalString DateOfExpiry => InternationalString.T("Date of expiry", "Ablaufdatum");
	public static InternationalString PreviousAppointment => InternationalString.T("Previous appointment", "Vorheriger Termin");
	public static InternationalString ReviewMailDisabled => InternationalString.T("Review mail disabled", "Bewertungsmail deaktiviert");
	public static InternationalString PaymentState => InternationalString.T("Payment state", "Zahlungsstatus");
	public static InternationalString Code => InternationalString.T("Code", "Code");
	public static InternationalString RelatedCode => InternationalString.T("Related code", "Zugehöriger Code");
	public static InternationalString Gross => InternationalString.T("Gross", "Brutto");
	public static InternationalString Net => InternationalString.T("Net", "Netto");
	public static InternationalString VoucherPrice => InternationalString.T("Voucher price", "Gutscheinpreis");
	public static InternationalString IncludedTax => InternationalString.T("Included tax", "Enthaltene Steuer");
	public static InternationalString TaxRate => InternationalString.T("Tax rate", "Steuersatz");
	public static InternationalString Reference => InternationalString.T("Reference", "Referenz");
	public static InternationalString Redeemed => InternationalString.T("Redeemed", "Eingelöst");
	public static InternationalString ResultingAppointment => InternationalString.T("Resulting appointment", "Daraus entstandener Termin");
	public static InternationalString ReservationDate => InternationalString.T("Reservation date", "Reservierungsdatum");
	public static InternationalString DeletionReason => InternationalString.T("Reason for deletion", "Löschgrund");
}
