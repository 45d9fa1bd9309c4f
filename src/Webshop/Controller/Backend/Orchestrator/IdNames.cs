namespace MainApp.Webshop.Controller.Backend.Orchestrator;

/// <summary>The element ids and names that the order item forms give their fields in the page.</summary>
public enum IdNames
{
	NeedsDeposit,
	Deposit
}

public static class IdNamesExtensions
{
	/// <summary>The id as the page carries it: the name in lower case, its words joined by '-' (e.g. "needs-deposit").</summary>
	public static string ToID(this IdNames name) =>
		string.Concat(name.ToString().Select((c, i) => char.IsUpper(c) && i > 0 ? "-" + char.ToLowerInvariant(c) : char.ToLowerInvariant(c).ToString()));
}
