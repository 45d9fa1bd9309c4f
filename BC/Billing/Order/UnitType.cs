namespace BC.Billing.Order;

// Declared by the invoices work (area 8) for the unit of an invoice line; the orders work owns BC.Billing.Order and
// may write it out (its translations, more units). At the merge its fuller copy replaces this one.
/// <summary>The unit a quantity of an order or invoice line is counted in; <see cref="None"/> shows no unit.</summary>
public enum UnitType
{
	None,
	Pieces,
}

/// <summary>The names of the units, as an invoice line shows them.</summary>
public static class UnitTypeTranslations
{
	public static string TrLong(UnitType unit) => unit switch
	{
		UnitType.Pieces => ACL.Sys.InternationalString.T("Pieces", "Stück"),
		_ => ""
	};

	public static string TrShort(this UnitType unit) => unit switch
	{
		UnitType.Pieces => ACL.Sys.InternationalString.T("pcs", "Stk."),
		_ => ""
	};
}
