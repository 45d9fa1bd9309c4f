namespace MainApp;

/// <summary>The drop zones this program is run for (setting `customer`): each has its own front ends and rules.</summary>
public enum Customers
{
	/// <summary>
	/// Being first, None is the value of an unset Customers.
	/// </summary>
	None,
	Telmerio,
	TakeOff,
	Hurricane,
	AlvaTro,
	Solbeno,
	Sysavia,
	DaltaTra,
	TandemSkyDive,
	Spaceland
}
