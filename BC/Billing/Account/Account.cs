using ACL.ES;

namespace BC.Billing.Account
{
	// Declared by the payments work (area 8) so that a payment from, or a refund to, a person's account balance can name the
	// account; the accounts work owns this namespace and writes the aggregate out (its copy replaces this one at the merge).
	/// <summary>A person's account balance at the drop zone.</summary>
	public class Account : Aggregate { }
}
