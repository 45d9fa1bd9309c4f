using ACL.ES;

namespace BC.Billing.ExpirationDate;

// Named by the products work (area 6), whose products refer to expiration dates by id; the expiration-date work
// writes this aggregate out. At the merge its copy replaces this one.
public class ExpirationDate : Aggregate;
