/*
 * Adds English and German texts to the shared partial Tr class; each property calls
 * InternationalString.T with the English text first and the German second whenever it is read.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static InternationalString MandatoryProducts => InternationalString.T("Mandatory products", "Pflichtprodukte");
	/// <summary>
	/// These two are full-sentence messages about a person's login, unlike the short labels around
	/// them.
	/// </summary>
	public static InternationalString SelfLoginMissing => InternationalString.T("No login was given.", "Es wurde kein Login angegeben.");
	public static InternationalString PersonHasOtherLogin => InternationalString.T("This person already has another login.", "Diese Person hat bereits ein anderes Login.");
	public static InternationalString Pricing => InternationalString.T("Pricing", "Preise");
}
