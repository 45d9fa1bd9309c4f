/*
 * Supplies the English and German texts, through InternationalString.T, for the account screens
 * and for the messages that the Account aggregate's checks report when a command is refused; a
 * second part holds the labels of the quick date ranges. Each property calls InternationalString.T
 * again on every read.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string Account => InternationalString.T("Account", "Konto");
	public static string Amount => InternationalString.T("Amount", "Betrag");
	public static string PayOut => InternationalString.T("Pay out", "Auszahlen");
	/// <summary>
	/// AccountExists through TransferOnlyBetweenAccounts are the messages of the Check calls in
	/// Account's handlers for opening an account and changing its balance, in the order those
	/// checks run.
	/// </summary>
	public static string AccountExists => InternationalString.T("The account exists already", "Das Konto existiert bereits");
	public static string AccountNeedsOwner => InternationalString.T("An account needs an owner", "Ein Konto braucht einen Inhaber");
	public static string OwnerHasAccount => InternationalString.T("The owner has an account already", "Der Inhaber hat bereits ein Konto");
	public static string NoAccountExists => InternationalString.T("No account exists", "Es existiert kein Konto");
	public static string AmountMustBePositive => InternationalString.T("The amount must be greater than 0", "Der Betrag muss größer als 0 sein");
	public static string TransferOnlyBetweenAccounts => InternationalString.T("A transfer moves money between two accounts", "Ein Übertrag bewegt Geld zwischen zwei Konten");
	public static string NotEnoughMoneyOnAccount => InternationalString.T("Not enough money on the account", "Nicht genug Geld auf dem Konto");
}

/// <summary>The quick ranges of the date filter over account movements, transfers and payments.</summary>
public static partial class Tr
{
	/// <summary>
	/// The same five labels with the same texts also exist in BC.Webshop.Translation, so a change
	/// of wording has to be made in both places.
	/// </summary>
	public static string Today => InternationalString.T("Today", "Heute");
	public static string ThisWeek => InternationalString.T("This week", "Diese Woche");
	public static string ThisMonth => InternationalString.T("This month", "Dieser Monat");
	public static string ThisYear => InternationalString.T("This year", "Dieses Jahr");
	public static string AllTime => InternationalString.T("All time", "Gesamter Zeitraum");
}
