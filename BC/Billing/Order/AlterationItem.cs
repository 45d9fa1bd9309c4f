using ACL.ES;
using ACL.Sys;
using BC.Billing.Modification;

namespace BC.Billing.Order
{
	// Declared by the discounts work (area 6) for ModificationEntry.GetAlterationItem; the orders work (area 8) owns this namespace and extends it.
	/// <summary>A discount or fee as an order item carries it: which modification, under which title, by how much.</summary>
	public record AlterationItem(AggregateID<Modification.Modification> ModificationID, LocalizableString Title, Alteration Alteration);
}
