namespace MainApp.Manifest.Controller.Backend.PersonView;

/// <summary>What the persons screen sorts its cards by.</summary>
public enum SortBy
{
	LastName,
	FirstName,
	CreationDate,
	TicketCount,
	AccountBalance
}

/// <summary>Which accounts the persons screen lists: the manifest's own, those of the JumpRun import (settled or not), or all.</summary>
public enum AccountFilter
{
	ManifestAccounts,
	UnsettledJRAccounts,
	SettledJRAccounts,
	/// <summary>
	/// Lists every account, whatever its source or settlement state.
	/// </summary>
	All
}
