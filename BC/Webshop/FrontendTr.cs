using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static InternationalString MandatoryProducts => InternationalString.T("Mandatory products", "Pflichtprodukte");
	public static InternationalString Pricing => InternationalString.T("Pricing", "Preise");
}
