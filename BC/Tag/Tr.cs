/*
 * Messages of the Tag aggregate: TagExists on a second open, TagUnknown for any other command on a
 * missing tag, and TagNeedsName from Validate.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string TagExists => InternationalString.T("The tag exists already", "Der Tag existiert bereits");
	public static string TagUnknown => InternationalString.T("Unknown tag", "Unbekannter Tag");
	public static string TagNeedsName => InternationalString.T("A tag needs a name", "Ein Tag braucht einen Namen");
}
