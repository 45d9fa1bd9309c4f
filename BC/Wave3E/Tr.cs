using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string SelectDiscount => InternationalString.T("Select discount", "Rabatt auswählen");
}
