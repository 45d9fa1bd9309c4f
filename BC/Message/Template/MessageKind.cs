using ACL.Sys;

namespace BC.Message.Template
{
	/// <summary>The occasion a message template is written for.</summary>
	public enum MessageKind
	{
		/// <summary>
		/// No member has an explicit value, so each is numbered by its position from 0:
		/// OrderConfirmation is 0, MyOrder 1 and Template 34. Inserting or reordering members
		/// changes the number of every later one.
		/// </summary>
		OrderConfirmation,
		MyOrder,
		/// <summary>
		/// Its description says the message is sent as written.
		/// </summary>
		MakePayment,
		ViewYourInvoice,
		Reminder,
		AppointmentChanged,
		/// <summary>
		/// Described as a link to book or move the appointment oneself, unlike AppointmentChanged,
		/// which reports a move already made.
		/// </summary>
		SchedulingLink,
		RescheduleJump,
		RescheduleJumpPRO,
		RescheduleJumpVisit,
		RescheduleVisit,
		RescheduleVoucher,
		OrderCancelled,
		/// <summary>
		/// This member and the next two form three stages, shown as the first, second and last
		/// payment reminder.
		/// </summary>
		FirstPaymentOverdue,
		SecondPaymentOverdue,
		LastPaymentOverdue,
		/// <summary>
		/// Shown as a cancellation for non-payment, not as a reminder.
		/// </summary>
		PaymentOrderCancelReminder,
		FormsMissing,
		FormsMissingReminder,
		VoucherMessage,
		GiftMessage,
		TandemVoucher,
		/// <summary>
		/// Shown to users as tandem vouchers for resellers.
		/// </summary>
		TandemVouchersForCraftmarket,
		FlightVoucher,
		DisclosureReminderPromotionOrder,
		DisclosureReminderPromotionOrderVisit,
		/// <summary>
		/// Shown as a plain message to the customer.
		/// </summary>
		OptInMailToCustomer,
		CustomEmailAndText,
		WebshopReviewEmail,
		/// <summary>
		/// This member and AssessmentEmail are described as sent at a set time from the
		/// appointment, before or after for this one and after for the assessment.
		/// MessageTemplateInfo.Offset holds that time, and a negative value means before.
		/// </summary>
		TimeBasedEmail,
		AssessmentEmail,
		HeavyPartyParticipantsMailReminder,
		ForgotPassword,
		/// <summary>
		/// Described as carrying the PDF templates of tickets, vouchers and invoices, not as the
		/// message of one occasion.
		/// </summary>
		Email,
		Template
	}

	/// <summary>The name (<see cref="T"/>) and the description (<see cref="I"/>) of each <see cref="MessageKind"/>.</summary>
	public static class MessageTranslations
	{
		/// <summary>
		/// Every member has an arm here, so the fallback only meets values outside the enum:
		/// (MessageKind)99 is built from the text "99" alone.
		/// </summary>
		public static InternationalString T(this MessageKind kind) => kind switch
		{
			MessageKind.OrderConfirmation => InternationalString.T("Order confirmation", "Bestellbestätigung"),
			MessageKind.MyOrder => InternationalString.T("My order", "Meine Bestellung"),
			MessageKind.MakePayment => InternationalString.T("Payment request", "Zahlungsaufforderung"),
			MessageKind.ViewYourInvoice => InternationalString.T("Invoice", "Rechnung"),
			MessageKind.Reminder => InternationalString.T("Reminder", "Erinnerung"),
			MessageKind.AppointmentChanged => InternationalString.T("Appointment changed", "Termin geändert"),
			MessageKind.SchedulingLink => InternationalString.T("Scheduling link", "Terminbuchungslink"),
			MessageKind.RescheduleJump => InternationalString.T("Reschedule jump", "Sprung verschieben"),
			MessageKind.RescheduleJumpPRO => InternationalString.T("Reschedule jump (PRO)", "Sprung verschieben (PRO)"),
			MessageKind.RescheduleJumpVisit => InternationalString.T("Reschedule jump (visit)", "Sprung verschieben (Besuch)"),
			MessageKind.RescheduleVisit => InternationalString.T("Reschedule visit", "Besuch verschieben"),
			MessageKind.RescheduleVoucher => InternationalString.T("Reschedule voucher", "Gutschein verschieben"),
			MessageKind.OrderCancelled => InternationalString.T("Order cancelled", "Bestellung storniert"),
			MessageKind.FirstPaymentOverdue => InternationalString.T("First payment reminder", "Erste Zahlungserinnerung"),
			MessageKind.SecondPaymentOverdue => InternationalString.T("Second payment reminder", "Zweite Zahlungserinnerung"),
			MessageKind.LastPaymentOverdue => InternationalString.T("Last payment reminder", "Letzte Zahlungserinnerung"),
			MessageKind.PaymentOrderCancelReminder => InternationalString.T("Cancellation for non-payment", "Stornierung wegen Nichtzahlung"),
			MessageKind.FormsMissing => InternationalString.T("Forms missing", "Formulare fehlen"),
			MessageKind.FormsMissingReminder => InternationalString.T("Forms missing reminder", "Erinnerung fehlende Formulare"),
			MessageKind.VoucherMessage => InternationalString.T("Voucher message", "Gutscheinnachricht"),
			MessageKind.GiftMessage => InternationalString.T("Gift message", "Geschenknachricht"),
			MessageKind.TandemVoucher => InternationalString.T("Tandem voucher", "Tandemgutschein"),
			MessageKind.TandemVouchersForCraftmarket => InternationalString.T("Tandem vouchers for resellers", "Tandemgutscheine für Wiederverkäufer"),
			MessageKind.FlightVoucher => InternationalString.T("Flight voucher", "Fluggutschein"),
			MessageKind.DisclosureReminderPromotionOrder => InternationalString.T("Disclosure reminder", "Erinnerung Einverständniserklärung"),
			MessageKind.DisclosureReminderPromotionOrderVisit => InternationalString.T("Disclosure reminder (visit)", "Erinnerung Einverständniserklärung (Besuch)"),
			MessageKind.OptInMailToCustomer => InternationalString.T("Message to customer", "Nachricht an Kunden"),
			MessageKind.CustomEmailAndText => InternationalString.T("Custom e-mail and text", "Eigene E-Mail und Text"),
			MessageKind.WebshopReviewEmail => InternationalString.T("Review request", "Bitte um Bewertung"),
			MessageKind.TimeBasedEmail => InternationalString.T("Time-based e-mail", "Zeitgesteuerte E-Mail"),
			MessageKind.AssessmentEmail => InternationalString.T("Assessment e-mail", "Bewertungs-E-Mail"),
			MessageKind.HeavyPartyParticipantsMailReminder => InternationalString.T("Heavy participants reminder", "Erinnerung schwere Teilnehmer"),
			MessageKind.ForgotPassword => InternationalString.T("Forgot password", "Passwort vergessen"),
			MessageKind.Email => InternationalString.T("E-mail", "E-Mail"),
			MessageKind.Template => InternationalString.T("Template", "Vorlage"),
			_ => InternationalString.T(kind.ToString())
		};

		/// <summary>
		/// Eleven kinds have a description of their own. Any other kind, such as OrderCancelled,
		/// gets kind.T(), so its description reads "Order cancelled" / "Bestellung storniert".
		/// </summary>
		public static InternationalString I(this MessageKind kind) => kind switch
		{
			MessageKind.OrderConfirmation => InternationalString.T("Sent when an order is confirmed", "Wird bei Bestätigung einer Bestellung gesendet"),
			MessageKind.MyOrder => InternationalString.T("A link to the order's overview", "Ein Link zur Übersicht der Bestellung"),
			MessageKind.MakePayment => InternationalString.T("Asks for the open amount with a payment link; sent as written", "Fordert den offenen Betrag mit Zahlungslink an; wird unverändert gesendet"),
			MessageKind.ViewYourInvoice => InternationalString.T("Sends the invoice", "Sendet die Rechnung"),
			MessageKind.Reminder => InternationalString.T("Reminds of an appointment", "Erinnert an einen Termin"),
			MessageKind.AppointmentChanged => InternationalString.T("Sent when an appointment was moved", "Wird gesendet, wenn ein Termin verschoben wurde"),
			MessageKind.SchedulingLink => InternationalString.T("A link to book or move the appointment oneself", "Ein Link, um den Termin selbst zu buchen oder zu verschieben"),
			MessageKind.TimeBasedEmail => InternationalString.T("Sent at the set time before or after the appointment", "Wird zur eingestellten Zeit vor oder nach dem Termin gesendet"),
			MessageKind.AssessmentEmail => InternationalString.T("Asks for an assessment at the set time after the appointment", "Bittet zur eingestellten Zeit nach dem Termin um eine Bewertung"),
			MessageKind.HeavyPartyParticipantsMailReminder => InternationalString.T("Reminds heavy participants at the set time", "Erinnert schwere Teilnehmer zur eingestellten Zeit"),
			MessageKind.Email => InternationalString.T("Carries the PDF templates of tickets, vouchers and invoices", "Trägt die PDF-Vorlagen von Tickets, Gutscheinen und Rechnungen"),
			_ => kind.T()
		};
	}
}
