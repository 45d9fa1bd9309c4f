using BC.Billing.Account;
using BC.Manifest.Person;
using BC.Manifest.Transfer;

namespace BC
{
	/// <summary>Short names for the projections that the self-service screens read (the tickets add theirs in their own part).</summary>
	public static partial class ProjectionStore
	{
		public static AccountProjection Accounts => AccountProjection.Instance;
		public static TransferProjection Transfers => TransferProjection.Instance;
		public static PersonProjection Persons => PersonProjection.Instance;
	}
}
