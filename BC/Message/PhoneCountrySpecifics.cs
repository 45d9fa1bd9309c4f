namespace BC.Webshop.Config;

/// <summary>A country's phone dialling facts, as the e-mail/SMS config keeps the chosen one: its name, its dial code
/// ("+49") and its ISO 3166 code ("DE"). The list to choose from is MainApp's PhoneNumberHelper.GetPhoneCountrySpecifics().</summary>
public record PhoneCountrySpecifics(string Name, string Dial_Code, string Code);
