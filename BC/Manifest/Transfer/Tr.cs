/*
 * English and German texts for transfers. Most are the prompts and rejection messages that
 * Transfer checks when handling RequestTransfer and FinishTransfer. Like every Tr member, each
 * property calls InternationalString.T with English first, then German, on every read.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string Transfer_VERB => InternationalString.T("Transfer", "Übertragen");
	public static string Transfers => InternationalString.T("Transfers", "Überträge");
	public static string PendingTransfers => InternationalString.T("Pending transfers", "Offene Überträge");
	public static string Started => InternationalString.T("Started", "Begonnen");
	public static string Finished => InternationalString.T("Finished", "Beendet");
	public static string Status => InternationalString.T("Status", "Status");
	public static string To_PERSON => InternationalString.T("To", "An");
	public static string Accept => InternationalString.T("Accept", "Annehmen");
	public static string Decline => InternationalString.T("Decline", "Ablehnen");
	/// <summary>
	/// The given text is interpolated as it stands: after "Send" in English, before "senden" in
	/// German.
	/// </summary>
	public static string Send2(string what) => InternationalString.T($"Send {what}", $"{what} senden");
	/// <summary>
	/// These four are typed InternationalString rather than string, unlike the texts around them.
	/// They match the TransferFinishType states Pending, Completed, Cancelled and Rejected.
	/// </summary>
	public static InternationalString Pending => InternationalString.T("Pending", "Offen");
	public static InternationalString Completed => InternationalString.T("Completed", "Abgeschlossen");
	public static InternationalString Cancelled => InternationalString.T("Cancelled", "Storniert");
	public static InternationalString Rejected => InternationalString.T("Rejected", "Abgelehnt");
	/// <summary>
	/// Transfer raises this when RequestTransfer reaches a transfer that already exists.
	/// </summary>
	public static string TransferExists => InternationalString.T("The transfer exists already", "Der Übertrag existiert bereits");
	public static string TransferUnknown => InternationalString.T("Unknown transfer", "Unbekannter Übertrag");
	public static string TransferNeedsInfo => InternationalString.T("Nothing to transfer given", "Nichts zu übertragen angegeben");
	public static string TransferFinishedAlready => InternationalString.T("The transfer is finished already", "Der Übertrag ist bereits beendet");
	/// <summary>
	/// Raised when FinishTransfer carries TransferFinishType.Pending, which does not end a
	/// transfer.
	/// </summary>
	public static string TransferFinishTypeMissing => InternationalString.T("Choose how the transfer ends", "Wählen Sie, wie der Übertrag endet");
	/// <summary>
	/// For a money transfer whose sender or recipient account is default.
	/// </summary>
	public static string SelectAccount => InternationalString.T("Select the sender's and the recipient's account", "Wählen Sie das Konto des Senders und des Empfängers");
	public static string SelectTicket => InternationalString.T("Select a ticket", "Wählen Sie ein Ticket");
	/// <summary>
	/// Money transfers compare accounts; ticket transfers use TransferToSamePerson and compare
	/// persons.
	/// </summary>
	public static string TransferToSameAccount => InternationalString.T("Sender and recipient must be different accounts", "Sender und Empfänger müssen verschiedene Konten sein");
	public static string TransferToSamePerson => InternationalString.T("Sender and recipient must be different persons", "Sender und Empfänger müssen verschiedene Personen sein");
	/// <summary>
	/// Raised when a pending transfer in TransferProjection already offers the same ticket.
	/// </summary>
	public static string TicketOfferedAlready => InternationalString.T("The ticket is offered already", "Das Ticket wird bereits angeboten");
}
