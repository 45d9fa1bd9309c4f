namespace BC.Billing.Order;

// Declared by the products work (area 6): products carry their restrictions (days, times, date ranges). The orders
// work (area 8) owns this type, its IsValid members and the restriction records; at the merge its copy replaces this one.
/// <summary>A rule that limits when a product can be booked.</summary>
public interface IRestriction;
