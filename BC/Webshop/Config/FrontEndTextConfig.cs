/*
 * Names the texts a drop zone may reword in its frontends and keeps its wording for each one. The
 * indexer on FrontEndTextConfigInfo reads the configured template first and falls back to the
 * built-in Default, which holds an English and German text for all sixteen types.
 * FrontEndTextTypeTranslation gives each type a short label for the config screen; this label is
 * separate from the text a customer sees.
 */
using ACL.Sys;
using BC.Config;

namespace BC.Webshop.Config
{
	/// <summary>The texts of the frontends that a drop zone may word itself.</summary>
	public enum FrontEndTextType
	{
		/// <summary>
		/// A new member needs an entry in Default: the indexer's fallback uses the plain dictionary
		/// indexer, which throws KeyNotFoundException for a missing key. It also needs a case in
		/// FrontEndTextTypeTranslation, or its label is only the member name.
		/// </summary>
		PaymentThankYou, EmailThankYou, Modify, RedeemVoucher, RedeemVoucherThankYou, AppointmentQuantityMax, NoSpaceForQuantity,
		SuccessfullyRegisteredAccount, PasswordReset, ResetPasswordClaimLoginDone, ResetPasswordSuccessFull,
		SelfSchedulingBookingLabel, SelfSchedulingPayOnlyLabel, SelfSchedulingRedeemVoucherLabel, SelfSchedulingInvalidLink, SelfSchedulingThankYou
	}

	/// <summary>
	/// Wraps a single localizable text so that a configured entry and a default entry have the same
	/// shape.
	/// </summary>
	public record TextTemplate(LocalizableString Text);

	/// <summary>The frontend texts, by type; a type without a text of its own shows its default.</summary>
	public record FrontEndTextConfigInfo(Dictionary<FrontEndTextType, TextTemplate> TextTemplates) : IConfigInfo
	{
		/// <summary>
		/// Falls back to the default text in three cases: a null dictionary, a missing key
		/// (GetValueOrDefault gives null), or an entry whose Text is null. For example, a config
		/// that sets only PaymentThankYou answers Modify with the default text that asks for the
		/// e-mail address.
		/// </summary>
		public LocalizableString this[FrontEndTextType type] =>
			TextTemplates?.GetValueOrDefault(type)?.Text ?? Default.TextTemplates[type].Text;

		/// <summary>
		/// Built once as a static and shared by every instance's fallback; it has an entry for each
		/// of the sixteen FrontEndTextType members.
		/// </summary>
		public static FrontEndTextConfigInfo Default { get; } = new(new Dictionary<FrontEndTextType, TextTemplate>
		{
			[FrontEndTextType.PaymentThankYou] = Text("Thank you for your order. You will receive a confirmation by e-mail.", "Vielen Dank für Ihre Bestellung. Sie erhalten eine Bestätigung per E-Mail."),
			[FrontEndTextType.EmailThankYou] = Text("Thank you. We have sent you an e-mail with a link.", "Vielen Dank. Wir haben Ihnen eine E-Mail mit einem Link geschickt."),
			[FrontEndTextType.Modify] = Text("Enter your e-mail address to receive a link to change your booking.", "Geben Sie Ihre E-Mail-Adresse ein, um einen Link zum Ändern Ihrer Buchung zu erhalten."),
			[FrontEndTextType.RedeemVoucher] = Text("Enter your voucher code to schedule your appointment.", "Geben Sie Ihren Gutscheincode ein, um Ihren Termin zu vereinbaren."),
			[FrontEndTextType.RedeemVoucherThankYou] = Text("Thank you. Your voucher has been redeemed.", "Vielen Dank. Ihr Gutschein wurde eingelöst."),
			[FrontEndTextType.AppointmentQuantityMax] = Text("There are no appointments left for this quantity.", "Für diese Anzahl sind keine Termine mehr frei."),
			[FrontEndTextType.NoSpaceForQuantity] = Text("Not enough space left for this quantity.", "Für diese Anzahl ist nicht genug Platz frei."),
			[FrontEndTextType.SuccessfullyRegisteredAccount] = Text("Your account has been registered.", "Ihr Konto wurde registriert."),
			[FrontEndTextType.PasswordReset] = Text("Enter your e-mail address to reset your password.", "Geben Sie Ihre E-Mail-Adresse ein, um Ihr Passwort zurückzusetzen."),
			[FrontEndTextType.ResetPasswordClaimLoginDone] = Text("Your login has been set up. You can log in now.", "Ihr Login wurde eingerichtet. Sie können sich jetzt anmelden."),
			[FrontEndTextType.ResetPasswordSuccessFull] = Text("Your password has been changed.", "Ihr Passwort wurde geändert."),
			[FrontEndTextType.SelfSchedulingBookingLabel] = Text("Your bookings", "Ihre Buchungen"),
			[FrontEndTextType.SelfSchedulingPayOnlyLabel] = Text("Open payments", "Offene Zahlungen"),
			[FrontEndTextType.SelfSchedulingRedeemVoucherLabel] = Text("Your vouchers", "Ihre Gutscheine"),
			[FrontEndTextType.SelfSchedulingInvalidLink] = Text("This link is not valid any more.", "Dieser Link ist nicht mehr gültig."),
			[FrontEndTextType.SelfSchedulingThankYou] = Text("Thank you. Your changes have been saved.", "Vielen Dank. Ihre Änderungen wurden gespeichert."),
		});

		/// <summary>
		/// Takes English first and German second, the same order in which both languages are passed
		/// to LocalizableString.T.
		/// </summary>
		static TextTemplate Text(string english, string german) => new(LocalizableString.T(english, german));
	}

	/// <summary>The names of the frontend texts in the current language.</summary>
	public static class FrontEndTextTypeTranslation
	{
		/// <summary>
		/// Gives the label that names a text type, not the text itself. A value outside the listed
		/// members, such as a cast integer, shows its enum name, untranslated.
		/// </summary>
		public static string T(FrontEndTextType type) => type switch
		{
			FrontEndTextType.PaymentThankYou => InternationalString.T("Thank you after payment", "Danke nach Zahlung"),
			FrontEndTextType.EmailThankYou => InternationalString.T("Thank you after requesting a link", "Danke nach Linkanforderung"),
			FrontEndTextType.Modify => InternationalString.T("Change booking", "Buchung ändern"),
			FrontEndTextType.RedeemVoucher => InternationalString.T("Redeem voucher", "Gutschein einlösen"),
			FrontEndTextType.RedeemVoucherThankYou => InternationalString.T("Thank you after redeeming", "Danke nach Einlösung"),
			FrontEndTextType.AppointmentQuantityMax => InternationalString.T("No appointments for the quantity", "Keine Termine für die Anzahl"),
			FrontEndTextType.NoSpaceForQuantity => InternationalString.T("No space for the quantity", "Kein Platz für die Anzahl"),
			FrontEndTextType.SuccessfullyRegisteredAccount => InternationalString.T("Account registered", "Konto registriert"),
			FrontEndTextType.PasswordReset => InternationalString.T("Reset password", "Passwort zurücksetzen"),
			FrontEndTextType.ResetPasswordClaimLoginDone => InternationalString.T("Login set up", "Login eingerichtet"),
			FrontEndTextType.ResetPasswordSuccessFull => InternationalString.T("Password changed", "Passwort geändert"),
			FrontEndTextType.SelfSchedulingBookingLabel => InternationalString.T("Self scheduling: bookings", "Selbstterminierung: Buchungen"),
			FrontEndTextType.SelfSchedulingPayOnlyLabel => InternationalString.T("Self scheduling: payments", "Selbstterminierung: Zahlungen"),
			FrontEndTextType.SelfSchedulingRedeemVoucherLabel => InternationalString.T("Self scheduling: vouchers", "Selbstterminierung: Gutscheine"),
			FrontEndTextType.SelfSchedulingInvalidLink => InternationalString.T("Self scheduling: invalid link", "Selbstterminierung: ungültiger Link"),
			FrontEndTextType.SelfSchedulingThankYou => InternationalString.T("Self scheduling: thank you", "Selbstterminierung: Danke"),
			_ => type.ToString()
		};
	}
}
