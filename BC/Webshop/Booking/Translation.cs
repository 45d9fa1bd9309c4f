/*
 * Adds to the partial class Translation in BC.Webshop three groups of English and German texts:
 * payment and voucher words of the booking screen, sheet and column names for webshop downloads,
 * and the labels, buttons and messages of the booking screen's forms. Every property is typed
 * InternationalString and is expression-bodied, so each read calls InternationalString.T anew. C#
 * joins these partial declarations with every other declaration of Translation into one class, so
 * a property name may appear only once across all of them.
 */
using ACL.Sys;

namespace BC.Webshop;

// The booking screen's and the message model's strings (integration, group C).
public static partial class Translation
{
	/// <summary>
	/// T gets the English text first and the German one second; nothing here picks a language.
	/// </summary>
	public static InternationalString CreditCard => InternationalString.T("Credit card", "Kreditkarte");
	public static InternationalString TandemJump => InternationalString.T("Tandem jump", "Tandemsprung");
	public static InternationalString AddAdditionalVoucher => InternationalString.T("Add another voucher", "Weiteren Gutschein hinzufügen");
}

// The webshop downloads' sheets and columns.
public static partial class Translation
{
	/// <summary>
	/// Sheet names; going by their texts, the two appointment variants split bookings by whether
	/// they have an appointment.
	/// </summary>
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
	/// <summary>
	/// Code reads the same in both languages yet still goes through T, so it is typed and called
	/// like every other column.
	/// </summary>
	public static InternationalString Code => InternationalString.T("Code", "Code");
	public static InternationalString RelatedCode => InternationalString.T("Related code", "Zugehöriger Code");
	/// <summary>
	/// Gross, Net, VoucherPrice and IncludedTax are only headings; no amount is worked out here.
	/// </summary>
	public static InternationalString Gross => InternationalString.T("Gross", "Brutto");
	public static InternationalString Net => InternationalString.T("Net", "Netto");
	public static InternationalString VoucherPrice => InternationalString.T("Voucher price", "Gutscheinpreis");
	public static InternationalString IncludedTax => InternationalString.T("Included tax", "Enthaltene Steuer");
	public static InternationalString Reference => InternationalString.T("Reference", "Referenz");
	public static InternationalString Redeemed => InternationalString.T("Redeemed", "Eingelöst");
	public static InternationalString ResultingAppointment => InternationalString.T("Resulting appointment", "Daraus entstandener Termin");
	public static InternationalString ReservationDate => InternationalString.T("Reservation date", "Reservierungsdatum");
	/// <summary>
	/// The property name puts the words in the order DeletionReason, while the English text reads
	/// "Reason for deletion".
	/// </summary>
	public static InternationalString DeletionReason => InternationalString.T("Reason for deletion", "Löschgrund");
}

// The booking screen's forms (order, items, payments, refunds, comments, history).
public static partial class Translation
{
	/// <summary>
	/// Properties in this block are in ordinal, case-sensitive order of their names, so PDF comes
	/// before Payment and DeleteOrderItemsConfirmation before DeletedEntries, because capitals sort
	/// before lower-case letters; a new property goes where that order puts it.
	/// </summary>
	public static InternationalString AddTicket => InternationalString.T("Add ticket", "Ticket hinzufügen");
	public static InternationalString Altitudes => InternationalString.T("Altitudes", "Höhen");
	public static InternationalString Available => InternationalString.T("Available", "Verfügbar");
	public static InternationalString CancelRescheduling => InternationalString.T("Cancel rescheduling", "Umbuchung abbrechen");
	public static InternationalString ChangeProduct => InternationalString.T("Change product", "Produkt ändern");
	public static InternationalString Comments => InternationalString.T("Comments", "Kommentare");
	public static InternationalString CourseBooking => InternationalString.T("Course booking", "Kursbuchung");
	public static InternationalString CourseVoucher => InternationalString.T("Course voucher", "Kursgutschein");
	public static InternationalString DateOfRemoval => InternationalString.T("Date of removal", "Entfernt am");
	public static InternationalString Delete => InternationalString.T("Delete", "Löschen");
	public static InternationalString DeleteOrder => InternationalString.T("Delete order", "Bestellung löschen");
	/// <summary>
	/// The German question addresses the reader formally with "Sie".
	/// </summary>
	public static InternationalString DeleteOrderItemsConfirmation => InternationalString.T("Do you really want to delete the selected items?", "Wollen Sie die ausgewählten Posten wirklich löschen?");
	public static InternationalString DeletedEntries => InternationalString.T("Deleted entries", "Gelöschte Einträge");
	public static InternationalString DepositAvailable => InternationalString.T("Deposit available", "Verfügbare Anzahlung");
	public static InternationalString DepositToUse => InternationalString.T("Deposit to use", "Zu verwendende Anzahlung");
	/// <summary>
	/// Unlike most labels in this block, this is a full sentence about a failed action, as are
	/// EmailRequired and VoucherDoesNotExist.
	/// </summary>
	public static InternationalString DepositUsageFailed => InternationalString.T("The deposit could not be used", "Die Anzahlung konnte nicht verwendet werden");
	public static InternationalString DisableReviewMail => InternationalString.T("Disable review mail", "Bewertungsmail deaktivieren");
	public static InternationalString DontReceiveSmsMessages => InternationalString.T("Don't receive SMS messages", "Keine SMS-Nachrichten erhalten");
	public static InternationalString EmailRequired => InternationalString.T("An e-mail address is required", "Eine E-Mail-Adresse ist erforderlich");
	public static InternationalString Emails => InternationalString.T("E-mails", "E-Mails");
	public static InternationalString EnableReviewMail => InternationalString.T("Enable review mail", "Bewertungsmail aktivieren");
	public static InternationalString Expiry => InternationalString.T("Expiry", "Ablauf");
	public static InternationalString Fee => InternationalString.T("Fee", "Gebühr");
	public static InternationalString FirstExpirationDate => InternationalString.T("First expiration date", "Erstes Ablaufdatum");
	public static InternationalString FlightDuration => InternationalString.T("Flight duration", "Flugdauer");
	/// <summary>
	/// Fun and, further down, Pro and PDF keep the same text in German.
	/// </summary>
	public static InternationalString Fun => InternationalString.T("Fun", "Fun");
	/// <summary>
	/// The text is just "Deposit"; the Is in the property name does not appear.
	/// </summary>
	public static InternationalString IsDeposit => InternationalString.T("Deposit", "Anzahlung");
	public static InternationalString Items => InternationalString.T("Items", "Posten");
	public static InternationalString KeepPricesWhenRescheduling => InternationalString.T("Keep prices when rescheduling", "Preise beim Umbuchen beibehalten");
	public static InternationalString Language => InternationalString.T("Language", "Sprache");
	public static InternationalString LastAppointmentChange => InternationalString.T("Last appointment change", "Letzte Terminänderung");
	public static InternationalString LastEditedOrders => InternationalString.T("Last edited orders", "Zuletzt bearbeitete Bestellungen");
	/// <summary>
	/// LastEditedOrders sorts before LastOrders because 'E' comes before 'O'.
	/// </summary>
	public static InternationalString LastOrders => InternationalString.T("Last orders", "Letzte Bestellungen");
	public static InternationalString ManualDate => InternationalString.T("Manual date", "Manuelles Datum");
	public static InternationalString ManualPrice => InternationalString.T("Manual price", "Manueller Preis");
	public static InternationalString ManualTime => InternationalString.T("Manual time", "Manuelle Zeit");
	public static InternationalString NewOrder => InternationalString.T("New order", "Neue Bestellung");
	public static InternationalString Orders => InternationalString.T("Orders", "Bestellungen");
	public static InternationalString OverrideEmail => InternationalString.T("Override e-mail", "E-Mail überschreiben");
	public static InternationalString PDF => InternationalString.T("PDF", "PDF");
	public static InternationalString PDFWithBackground => InternationalString.T("PDF with background", "PDF mit Hintergrund");
	public static InternationalString Payment => InternationalString.T("Payment", "Zahlung");
	public static InternationalString PrintCoverLetter => InternationalString.T("Print cover letter", "Anschreiben drucken");
	public static InternationalString Printed => InternationalString.T("Printed", "Gedruckt");
	public static InternationalString Pro => InternationalString.T("Pro", "Pro");
	public static InternationalString RedeemVoucher => InternationalString.T("Redeem voucher", "Gutschein einlösen");
	public static InternationalString RedemptionDate => InternationalString.T("Redemption date", "Einlösedatum");
	/// <summary>
	/// The German text is "Erfassen", the same verb RegisterExternalPayment uses, not a form of
	/// "registrieren".
	/// </summary>
	public static InternationalString Register => InternationalString.T("Register", "Erfassen");
	public static InternationalString RegisterExternalPayment => InternationalString.T("Register external payment", "Externe Zahlung erfassen");
	public static InternationalString Reschedule => InternationalString.T("Reschedule", "Umbuchen");
	/// <summary>
	/// The English text says "Kind of rescheduling", not "type".
	/// </summary>
	public static InternationalString ReschedulingType => InternationalString.T("Kind of rescheduling", "Art der Umbuchung");
	public static InternationalString RestoreOrder => InternationalString.T("Restore order", "Bestellung wiederherstellen");
	public static InternationalString Save => InternationalString.T("Save", "Speichern");
	public static InternationalString SelectTickets => InternationalString.T("Select tickets", "Tickets auswählen");
	public static InternationalString SendAsEmail => InternationalString.T("Send as e-mail", "Als E-Mail senden");
	public static InternationalString SendAsSms => InternationalString.T("Send as SMS", "Als SMS senden");
	public static InternationalString SendLinkAndSave => InternationalString.T("Send link and save", "Link senden und speichern");
	public static InternationalString SendToCustomer => InternationalString.T("Send to customer", "An Kunden senden");
	public static InternationalString SetDateManually => InternationalString.T("Set date manually", "Datum manuell setzen");
	public static InternationalString ShowFreeLocationSelection => InternationalString.T("Show free location selection", "Freie Ortsauswahl anzeigen");
	public static InternationalString ShowMore => InternationalString.T("Show more", "Mehr anzeigen");
	/// <summary>
	/// The texts drop the Simple of the property name: "Custom item" and "Freier Posten".
	/// </summary>
	public static InternationalString SimpleCustomItem => InternationalString.T("Custom item", "Freier Posten");
	public static InternationalString SplitEqually => InternationalString.T("Split equally", "Gleichmäßig aufteilen");
	public static InternationalString SubmitOrRemoveDeposit => InternationalString.T("Submit or remove the deposit", "Anzahlung übernehmen oder entfernen");
	public static InternationalString TandemBooking => InternationalString.T("Tandem booking", "Tandembuchung");
	public static InternationalString Tickets => InternationalString.T("Tickets", "Tickets");
	/// <summary>
	/// TicketsWithoutAppointment follows Tickets because a name sorts before any longer name that
	/// begins with it.
	/// </summary>
	public static InternationalString TicketsWithoutAppointment => InternationalString.T("Tickets without appointment", "Tickets ohne Termin");
	public static InternationalString Tip => InternationalString.T("Tip", "Trinkgeld");
	public static InternationalString TransferredEntries => InternationalString.T("Transferred entries", "Übertragene Einträge");
	public static InternationalString TunnelBooking => InternationalString.T("Tunnel booking", "Tunnelbuchung");
	public static InternationalString TunnelVoucher => InternationalString.T("Tunnel voucher", "Tunnelgutschein");
	public static InternationalString UnpaidOrders => InternationalString.T("Unpaid orders", "Unbezahlte Bestellungen");
	/// <summary>
	/// UnsentVouchers and UnusedVouchers have similar names; their texts tell them apart as not
	/// sent and not redeemed.
	/// </summary>
	public static InternationalString UnsentVouchers => InternationalString.T("Unsent vouchers", "Nicht versendete Gutscheine");
	public static InternationalString UnusedVouchers => InternationalString.T("Unused vouchers", "Nicht eingelöste Gutscheine");
	public static InternationalString UseAll => InternationalString.T("Use all", "Alles verwenden");
	public static InternationalString UseDeposit => InternationalString.T("Use deposit", "Anzahlung verwenden");
	public static InternationalString UseOrderContact => InternationalString.T("Use the order's contact", "Kontakt der Bestellung verwenden");
	/// <summary>
	/// This is the last property of the block in ordinal order, so a property whose name sorts
	/// after it goes below it.
	/// </summary>
	public static InternationalString VoucherDoesNotExist => InternationalString.T("The voucher does not exist", "Der Gutschein existiert nicht");
}
