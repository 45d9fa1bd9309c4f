/*
 * Adds menu names to Tr; Rotation and Teams read the same in both languages but still go through T
 * like every other entry.
 */
using ACL.Sys;

namespace BC;

// the back office's sidebar and the jumper's menu
public static partial class Tr
{
	public static string Attendance => InternationalString.T("Attendance", "Anwesenheit");
	public static string Rotation => InternationalString.T("Rotation", "Rotation");
	public static string Checkout => InternationalString.T("Checkout", "Kasse");
	public static string Teams => InternationalString.T("Teams", "Teams");
	public static string JumpSearch => InternationalString.T("Jump search", "Sprungsuche");
	public static string WorkRotation => InternationalString.T("Work rotation", "Arbeitsrotation");
}
