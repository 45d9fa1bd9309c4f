/*
 * English and German texts for tickets and their screens. Each property passes the English text
 * first and the German second to InternationalString.T. Being expression-bodied, a property calls
 * T again on every read instead of caching a result. Tr is a partial static class, so these
 * members sit beside the texts of other areas under the one name BC.Tr, and each name here must
 * stay unique across all of its parts.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	/// <summary>
	/// Messages meant for a rejected ticket command, up to TicketPriceChangeNeedsReason. Each
	/// states the broken rule as a full sentence in both languages.
	/// </summary>
	public static string TicketExists => InternationalString.T("The ticket exists already", "Das Ticket existiert bereits");
	public static string TicketUnknown => InternationalString.T("Unknown ticket", "Unbekanntes Ticket");
	public static string TicketUsedAlready => InternationalString.T("The ticket has been used already", "Das Ticket wurde bereits verwendet");
	public static string TicketVoidedAlready => InternationalString.T("The ticket has been voided already", "Das Ticket wurde bereits entwertet");
	public static string TicketInOtherSystem => InternationalString.T("The ticket has been transferred to another system", "Das Ticket wurde in ein anderes System übertragen");
	/// <summary>
	/// The English and German sentences state the same rule: only a person's ticket with a limited
	/// number of jumps.
	/// </summary>
	public static string TicketNotTransferable => InternationalString.T("Only a person's ticket with a limited number of jumps can be transferred", "Nur ein Personenticket mit begrenzter Sprungzahl kann übertragen werden");
	public static string TicketNotConvertible => InternationalString.T("A ticket can only be converted into another ticket of its owner", "Ein Ticket kann nur in ein anderes Ticket seines Besitzers umgewandelt werden");
	public static string TicketNeedsOwner => InternationalString.T("A ticket needs a person or a team", "Ein Ticket braucht eine Person oder ein Team");
	public static string TicketEndBeforeStart => InternationalString.T("The end date must not be before the start date", "Das Enddatum darf nicht vor dem Startdatum liegen");
	public static string TicketPriceMustNotBeNegative => InternationalString.T("The price must not be negative", "Der Preis darf nicht negativ sein");
	public static string TicketPriceChangeNeedsReason => InternationalString.T("Give a reason for the price change", "Geben Sie einen Grund für die Preisänderung an");
	/// <summary>
	/// Prompts and action labels follow, up to Convert.
	/// </summary>
	public static string SelectTransferSystem => InternationalString.T("Select the system to transfer to", "Wählen Sie das Zielsystem");
	public static string ChangePrice => InternationalString.T("Change price", "Preis ändern");
	public static string TransferToSystem => InternationalString.T("Transfer to another system", "In anderes System übertragen");
	public static string Convert => InternationalString.T("Convert", "Umwandeln");
	/// <summary>
	/// Short status and column labels, kept as one or two words in both languages.
	/// </summary>
	public static string Transferred => InternationalString.T("Transferred", "Übertragen");
	public static string Used => InternationalString.T("Used", "Verwendet");
	public static string Unused => InternationalString.T("Unused", "Unverwendet");
	public static string Paid => InternationalString.T("Paid", "Bezahlt");
	public static string Unpaid => InternationalString.T("Unpaid", "Unbezahlt");
	public static string Valid => InternationalString.T("Valid", "Gültig");
	public static string PaidBy => InternationalString.T("Paid by", "Bezahlt von");
	public static string PaidFor => InternationalString.T("Paid for", "Bezahlt für");
	public static string ForFree => InternationalString.T("For free", "Kostenlos");
	/// <summary>
	/// The date arrives already formatted as a string and is inserted unchanged into both
	/// sentences, at the end of each. Any date format is the caller's choice.
	/// </summary>
	public static string NotUsableBefore(string date) => InternationalString.T($"Not usable before {date}", $"Nicht verwendbar vor {date}");
	public static string Count => InternationalString.T("Count", "Anzahl");
	public static string Sport => InternationalString.T("Sport", "Sport");
	public static string Persons => InternationalString.T("Persons", "Personen");
	public static string OrderItemCancelled => InternationalString.T("The order item was cancelled", "Die Bestellposition wurde storniert");
}
