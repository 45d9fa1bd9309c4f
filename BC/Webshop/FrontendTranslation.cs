using ACL.Sys;

namespace BC.Webshop;

/// <summary>The shop front ends' strings (booking, cart, vouchers, self-scheduling, accounts).</summary>
public static partial class Translation
{
	public static InternationalString ResetPassword => InternationalString.T("Reset password", "Passwort zurücksetzen");
	public static InternationalString ProductChoice => InternationalString.T("Choose your product", "Produktauswahl");
	public static InternationalString Password => InternationalString.T("Password", "Passwort");
	public static InternationalString Item => InternationalString.T("Item", "Artikel");
	public static InternationalString Username => InternationalString.T("Username", "Benutzername");
	public static InternationalString TandemVoucher => InternationalString.T("Tandem voucher", "Tandemgutschein");
	public static InternationalString NoAppointment => InternationalString.T("No appointment", "Kein Termin");
	public static InternationalString CreateAccount => InternationalString.T("Create account", "Konto anlegen");
	public static InternationalString Checkout => InternationalString.T("Checkout", "Zur Kasse");
	public static InternationalString VoucherExpired => InternationalString.T("This voucher has expired.", "Dieser Gutschein ist abgelaufen.");
	public static InternationalString VoucherCodeInvalid => InternationalString.T("This voucher code is not valid.", "Dieser Gutscheincode ist ungültig.");
	public static InternationalString VoucherCode => InternationalString.T("Voucher code", "Gutscheincode");
	public static InternationalString Unschedule => InternationalString.T("Remove appointment", "Termin entfernen");
	public static InternationalString TotalInclTax => InternationalString.T("Total (incl. tax)", "Gesamt (inkl. MwSt.)");
	public static InternationalString TicketExpired => InternationalString.T("This ticket has expired.", "Dieses Ticket ist abgelaufen.");
	public static InternationalString TicketCodeInvalid => InternationalString.T("This ticket code is not valid.", "Dieser Ticketcode ist ungültig.");
	public static InternationalString TicketCode => InternationalString.T("Ticket code", "Ticketcode");
	public static InternationalString Ticket => InternationalString.T("Ticket", "Ticket");
	public static InternationalString TakeOffCoupon => InternationalString.T("Coupon", "Gutscheincode");
	public static InternationalString Subtotal => InternationalString.T("Subtotal", "Zwischensumme");
	public static InternationalString ServiceFee => InternationalString.T("Service fee", "Servicegebühr");
	public static InternationalString SendLink => InternationalString.T("Send link", "Link senden");
	public static InternationalString ScheduleChange => InternationalString.T("Change appointment", "Termin ändern");
	public static InternationalString RightOfWithdrawal => InternationalString.T("Right of withdrawal", "Widerrufsrecht");
	public static InternationalString Remove => InternationalString.T("Remove", "Entfernen");
	public static InternationalString PaymentMethod => InternationalString.T("Payment method", "Zahlungsart");
	public static InternationalString OutsideCameraMultiLine => InternationalString.T("Outside\ncamera", "Außen-\nkamera");
	public static InternationalString HandCameraMultiLine => InternationalString.T("Hand\ncamera", "Hand-\nkamera");
	public static InternationalString Order => InternationalString.T("Order", "Bestellen");
	public static InternationalString OptionalName => InternationalString.T("Name (optional)", "Name (optional)");
	public static InternationalString MoneyVoucherWithValue(decimal value) => InternationalString.T($"Voucher worth {value:0.00} €", $"Wertgutschein über {value:0.00} €");
	public static InternationalString CustomMoneyVoucher => InternationalString.T("Voucher of your chosen value", "Wertgutschein mit Wunschbetrag");
	public static InternationalString Logout => InternationalString.T("Log out", "Abmelden");
	public static InternationalString JumpTookPlaceAlready => InternationalString.T("This jump has already taken place.", "Dieser Sprung hat bereits stattgefunden.");
	public static InternationalString CurrentLocation => InternationalString.T("Current location", "Aktueller Standort");
	public static InternationalString ContinueShopping => InternationalString.T("Continue shopping", "Weiter einkaufen");
	public static InternationalString Close => InternationalString.T("Close", "Schließen");
	public static InternationalString ChooseYourOptions => InternationalString.T("Choose your options", "Wählen Sie Ihre Optionen");
	public static InternationalString CancelChange => InternationalString.T("Cancel change", "Änderung verwerfen");
	public static InternationalString BillingAddress => InternationalString.T("Billing address", "Rechnungsadresse");
	public static InternationalString AddTickets => InternationalString.T("Add tickets", "Tickets hinzufügen");
	public static InternationalString ShowTos1 => InternationalString.T("I have read and accept the ", "Ich habe die ");
	public static InternationalString ShowTos2 => InternationalString.T("terms and conditions", "Allgemeinen Geschäftsbedingungen");
	public static InternationalString ShowTos3 => InternationalString.T(".", " gelesen und akzeptiere sie.");
	public static InternationalString IReadAndAcceptedTos => InternationalString.T("I have read and accept the terms and conditions", "Ich habe die AGB gelesen und akzeptiere sie");
	public static InternationalString LoginNoun => InternationalString.T("Login", "Anmeldung");
	public static InternationalString Pay => InternationalString.T("Pay", "Bezahlen");
	public static InternationalString YourBookingsPriceChanged => InternationalString.T("The price of your booking has changed", "Der Preis Ihrer Buchung hat sich geändert");
	public static InternationalString FinishVoucherRedemption => InternationalString.T("Redeem voucher", "Gutschein einlösen");
	public static InternationalString ConfirmChanges => InternationalString.T("Confirm changes", "Änderungen bestätigen");
	public static InternationalString CancelChanges => InternationalString.T("Discard changes", "Änderungen verwerfen");
	public static InternationalString ThePaymentHasFailed => InternationalString.T("The payment has failed.", "Die Zahlung ist fehlgeschlagen.");
	public static InternationalString RestartPayment => InternationalString.T("Try the payment again", "Zahlung erneut starten");
	public static InternationalString StartPaymentButton(string paymentMethod) => InternationalString.T($"Pay with {paymentMethod}", $"Mit {paymentMethod} bezahlen");
	public static InternationalString ShippingType => InternationalString.T("Delivery", "Versandart");
	public static InternationalString SelectQuantityTakeOff => InternationalString.T("How many jumps?", "Wie viele Sprünge?");
	public static InternationalString NoVoucherToSell => InternationalString.T("There are no vouchers on sale at the moment.", "Zurzeit sind keine Gutscheine erhältlich.");
	public static InternationalString AddVoucher => InternationalString.T("Add voucher", "Gutschein hinzufügen");
	public static InternationalString AddAnotherVoucher => InternationalString.T("Add another voucher", "Weiteren Gutschein hinzufügen");
}
