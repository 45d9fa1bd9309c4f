using ACL.Sys;

namespace BC;

/// <summary>The domain's error texts that forms show beside a field, in the session's language.</summary>
public static partial class TError
{
	public static string ColumnCountCannotBeMadeSmaller => InternationalString.T("The number of columns cannot be made smaller", "Die Anzahl der Spalten kann nicht verringert werden");
	public static string RowCountCannotBeMadeSmaller => InternationalString.T("The number of rows cannot be made smaller", "Die Anzahl der Zeilen kann nicht verringert werden");
}
