using ACL.ES;
using ACL.Sys;
using BC.Config;
using BC.Message.HeaderFooter;

namespace BC.Webshop.Config
{
	/// <summary>When the order confirmation e-mail goes out.</summary>
	public enum OrderConfirmationSendingType
	{
		/// <summary>As soon as the order is placed.</summary>
		OnOrder,
		/// <summary>Once a first payment (e.g. the deposit) has come in.</summary>
		OnFirstPayment,
		/// <summary>Once the order is paid in full.</summary>
		OnFullPayment
	}

	public static class OrderConfirmationSendingTypeTranslation
	{
		public static InternationalString T(OrderConfirmationSendingType type) => type switch
		{
			OrderConfirmationSendingType.OnOrder => InternationalString.T("When the order is placed", "Bei Bestellung"),
			OrderConfirmationSendingType.OnFirstPayment => InternationalString.T("After the first payment", "Nach der ersten Zahlung"),
			OrderConfirmationSendingType.OnFullPayment => InternationalString.T("When fully paid", "Nach vollständiger Bezahlung"),
			_ => InternationalString.T(type.ToString())
		};
	}

	/// <summary>Whether customers are asked for SMS: not at all, they must opt in, or they may opt out.</summary>
	public enum SmsSendingPermission
	{
		Undefined,
		OptIn,
		OptOut
	}

	/// <summary>A country's phone number prefix, e.g. ("Germany", "+49", "DE").</summary>
	public record PhoneCountrySpecifics(string Name, string Dial_Code, string Code);

	/// <summary>The header and footer each sort of e-mail gets when its template names none.</summary>
	public record DefaultHeaderFooterConfig(
		AggregateID<EmailHeaderFooter> AutomaticDefault,
		AggregateID<EmailHeaderFooter> MassEmailDefault,
		AggregateID<EmailHeaderFooter> CommentEmailDefault);

	/// <summary>The e-mail tab of the webshop configuration.</summary>
	public record EmailConfigInfo(
		OrderConfirmationSendingType OrderConfirmationSendingType,
		string? DefaultBccEmailAddress,
		bool SendBccForManualEmails,
		PhoneCountrySpecifics? PhoneCountrySpecifics,
		DefaultHeaderFooterConfig HeaderFooterDefaults,
		SmsSendingPermission SmsSendingPermission) : IConfigInfo
	{
		/// <summary>Whether a new contact starts opted out of SMS: only where customers must opt in.</summary>
		public bool OptOutOfSms() => SmsSendingPermission == SmsSendingPermission.OptIn;
	}
}
