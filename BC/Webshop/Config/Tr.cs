/*
 * Adds English and German labels for the webshop config screen to the shared partial Tr class;
 * each property calls InternationalString.T again on every read.
 */
using ACL.Sys;

namespace BC;

/// <summary>The domain's strings that the webshop's config screen shows.</summary>
public static partial class Tr
{
	public static string TandemInstructorTrainingJump => InternationalString.T("Tandem instructor training jump", "Tandemlehrer-Ausbildungssprung");
	public static string UnlimitedSportJumps => InternationalString.T("Unlimited sport jumps", "Unbegrenzte Sportsprünge");
	/// <summary>
	/// Both language forms are the same word.
	/// </summary>
	public static string Event => InternationalString.T("Event", "Event");
	public static string Remark => InternationalString.T("Remark", "Bemerkung");
}
