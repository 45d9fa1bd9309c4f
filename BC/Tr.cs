using static ACL.MUI.T;

namespace BC;

/// <summary>The domain's strings, in the session's language.</summary>
public static partial class Tr
{
	public static string Tax => Tr("Tax", "Steuer");
	public static string TaxPercent => Tr("Tax %", "Steuer %");
	public static string IsPartialTax => Tr("Partial taxes", "Teilsteuern");
	public static string AddPartialTax => Tr("Add partial tax", "Teilsteuer hinzufügen");
	public static string TaxRateExists => Tr("The tax rate exists already", "Der Steuersatz existiert bereits");
	public static string TaxRateUnknown => Tr("Unknown tax rate", "Unbekannter Steuersatz");
	public static string TaxRateMustBePositive => Tr("A tax rate must be greater than 0", "Ein Steuersatz muss größer als 0 sein");
	public static string TaxNeedsName => Tr("Each partial tax needs a name", "Jede Teilsteuer braucht einen Namen");
}
