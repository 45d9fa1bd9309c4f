using ACL.Sys;

namespace BC;

/// <summary>The persons', licenses' and permits' strings.</summary>
public static partial class Tr
{
	public static string PersonExists => InternationalString.T("The person exists already", "Die Person existiert bereits");
	public static string PersonUnknown => InternationalString.T("Unknown person", "Unbekannte Person");
	public static string PersonDeleted => InternationalString.T("The person has been deleted", "Die Person wurde gelöscht");
	public static string PersonNeedsName => InternationalString.T("A person needs a first or a last name", "Eine Person braucht einen Vor- oder Nachnamen");
	public static string DateOfBirthInFuture => InternationalString.T("The date of birth lies in the future", "Das Geburtsdatum liegt in der Zukunft");
	public static string CannotMergePersonIntoItself => InternationalString.T("A person cannot be merged into itself", "Eine Person kann nicht mit sich selbst fusioniert werden");
	public static string AddressExists => InternationalString.T("The address exists already", "Die Adresse existiert bereits");
	public static string AddressUnknown => InternationalString.T("Unknown address", "Unbekannte Adresse");
	public static string AddressNeedsStreetOrCity => InternationalString.T("An address needs a street or a city", "Eine Adresse braucht eine Straße oder einen Ort");
	public static string PhoneNumberExists => InternationalString.T("The phone number exists already", "Die Telefonnummer existiert bereits");
	public static string PhoneNumberUnknown => InternationalString.T("Unknown phone number", "Unbekannte Telefonnummer");
	public static string PhoneNumberInvalid => InternationalString.T("Invalid phone number", "Ungültige Telefonnummer");
	public static string EmailAddressExists => InternationalString.T("The e-mail address exists already", "Die E-Mail-Adresse existiert bereits");
	public static string EmailAddressUnknown => InternationalString.T("Unknown e-mail address", "Unbekannte E-Mail-Adresse");
	public static string EmailAddressInvalid => InternationalString.T("Invalid e-mail address", "Ungültige E-Mail-Adresse");
	public static string EmergencyContactExists => InternationalString.T("The emergency contact exists already", "Der Notfallkontakt existiert bereits");
	public static string EmergencyContactUnknown => InternationalString.T("Unknown emergency contact", "Unbekannter Notfallkontakt");
	public static string EmergencyContactIncomplete => InternationalString.T("An emergency contact needs a name and a phone number", "Ein Notfallkontakt braucht einen Namen und eine Telefonnummer");
	public static string WeightMustBePositive => InternationalString.T("The weight must be greater than 0", "Das Gewicht muss größer als 0 sein");
	public static string FlagNeedsReason => InternationalString.T("A flag needs a reason", "Eine Markierung braucht einen Grund");
	public static string DateMustNotBeInFuture => InternationalString.T("The date must not lie in the future", "Das Datum darf nicht in der Zukunft liegen");
	public static string PersonOrderInvalid => InternationalString.T("Each person may appear only once in the order", "Jede Person darf in der Reihenfolge nur einmal vorkommen");
	public static string LicenseExists => InternationalString.T("The license exists already", "Die Lizenz existiert bereits");
	public static string LicenseUnknown => InternationalString.T("Unknown license", "Unbekannte Lizenz");
	public static string LicenseAlreadyVoided => InternationalString.T("The license has been voided already", "Die Lizenz wurde bereits entwertet");
	public static string LicenseNeedsPerson => InternationalString.T("A license needs a person", "Eine Lizenz braucht eine Person");
	public static string LicenseNeedsExpirationDate => InternationalString.T("The license needs an expiration date after its issuance date", "Die Lizenz braucht ein Ablaufdatum nach dem Ausstellungsdatum");
	public static string CustomLicenseNeedsType => InternationalString.T("A custom license needs a name", "Eine eigene Lizenz braucht einen Namen");
	public static string PermitExists => InternationalString.T("The permit exists already", "Die Berechtigung existiert bereits");
	public static string PermitUnknown => InternationalString.T("Unknown permit", "Unbekannte Berechtigung");
	public static string PermitAlreadyVoided => InternationalString.T("The permit has been voided already", "Die Berechtigung wurde bereits entwertet");
	public static string PermitNeedsPerson => InternationalString.T("A permit needs a person", "Eine Berechtigung braucht eine Person");
	public static string PermitExpired => InternationalString.T("The permit would be expired already", "Die Berechtigung wäre bereits abgelaufen");
	public static string GearExists => InternationalString.T("The gear exists already", "Die Ausrüstung existiert bereits");
	public static string GearUnknown => InternationalString.T("Unknown gear", "Unbekannte Ausrüstung");
	public static string GearNeedsPerson => InternationalString.T("Gear needs a person", "Ausrüstung braucht eine Person");
	public static string RigNeedsName => InternationalString.T("A rig needs a name or a code", "Ein Fallschirm braucht einen Namen oder einen Code");
	public static string ShowMore => InternationalString.T("Show more", "Mehr anzeigen");
	public static string ShowLess => InternationalString.T("Show less", "Weniger anzeigen");
	public static string ReverseSortDirection => InternationalString.T("Reverse order", "Umgekehrte Reihenfolge");
	public static string Permit => InternationalString.T("Permit", "Berechtigung");
	public static string ExpirationDate => InternationalString.T("Expiration date", "Ablaufdatum");
	public static string Issue => InternationalString.T("Issue", "Ausstellen");
	public static string Change => InternationalString.T("Change", "Ändern");
	public static string MinStudentWeight => InternationalString.T("Min. student weight", "Min. Schülergewicht");
	public static string MaxStudentWeight => InternationalString.T("Max. student weight", "Max. Schülergewicht");
	public static string HandycamCertified => InternationalString.T("Handycam certified", "Handycam-zertifiziert");
	public static string Voided => InternationalString.T("Voided", "Entwertet");
	public static string Expired => InternationalString.T("Expired", "Abgelaufen");
	public static string Void => InternationalString.T("Void", "Entwerten");
	public static string BlockManifesting => InternationalString.T("Block manifesting", "Manifestieren sperren");
	public static string Reason => InternationalString.T("Reason", "Grund");
	public static string LastJumpDate => InternationalString.T("Last jump date", "Letzter Sprung");
	public static string LastTandemInstructorDate => InternationalString.T("Last tandem instructor date", "Letzter Sprung als Tandempilot");
}
