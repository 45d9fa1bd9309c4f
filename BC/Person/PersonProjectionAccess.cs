using BC.Manifest.Person;

namespace BC.Person
{
	public partial class Person
	{
		/// <summary>The registered persons (as <see cref="Billing.Account.Account.Projection"/> gives the accounts).</summary>
		public static PersonProjection Projection => PersonProjection.Instance;
	}
}
