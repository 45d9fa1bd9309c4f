using System.Globalization;
using ACL.Sys;
using BC.Webshop.Config;
using PhoneNumbers;

namespace MainApp;

/// <summary>Phone numbers in E.164 form (on libphonenumber), and the list of countries with their dial codes.</summary>
public static class PhoneNumberHelper
{
	static readonly PhoneNumberUtil Util = PhoneNumberUtil.GetInstance();
	/// <summary>
	/// Lazy builds the sorted country list only once, on first use, even with concurrent callers.
	/// </summary>
	static readonly Lazy<PhoneCountrySpecifics[]> Countries = new(LoadCountries);

	/// <summary>Loads libphonenumber's metadata and the country list once at start.</summary>
	public static void Init() => _ = Countries.Value;

	/// <summary>The number in E.164 form ("+4917112345678"); a national number is read as one of the program's home
	/// country (the region of its default language's culture). Null for an empty text or one that is no possible number.</summary>
	public static string? ParsePhoneNumber(string? number)
	{
		if (string.IsNullOrWhiteSpace(number)) return null;
		try
		{
			// With region "ZZ", only text that starts with + and a country code parses. Anything
			// else throws and gives null.
			var parsed = Util.Parse(number, HomeRegion());
			// IsPossibleNumber checks the length only, not whether the number is in use.
			return Util.IsPossibleNumber(parsed) ? Util.Format(parsed, PhoneNumberFormat.E164) : null;
		}
		catch (NumberParseException)
		{
			return null;
		}
	}

	/// <summary>Every country libphonenumber knows, by English name, with its dial code and ISO code.</summary>
	public static IEnumerable<PhoneCountrySpecifics> GetPhoneCountrySpecifics() => Countries.Value;

	static string HomeRegion()
	{
		var culture = Local.GetLanguageCulture(Local.DefaultLanguage);
		// A neutral culture such as "de" has no region, and RegionInfo rejects it, so the unknown
		// region "ZZ" is used.
		try { return culture.IsNeutralCulture || culture.Name == "" ? "ZZ" : new RegionInfo(culture.Name).TwoLetterISORegionName; }
		catch (ArgumentException) { return "ZZ"; }
	}

	static PhoneCountrySpecifics[] LoadCountries()
		=> Util.GetSupportedRegions()
			.Select(code => new PhoneCountrySpecifics(RegionName(code), "+" + Util.GetCountryCodeForRegion(code), code))
			.OrderBy(c => c.Name, StringComparer.InvariantCulture)
			.ToArray();

	static string RegionName(string code)
	{
		// A code that .NET does not know as a region keeps the raw code as its name.
		try { return new RegionInfo(code).EnglishName; }
		catch (ArgumentException) { return code; }
	}
}
