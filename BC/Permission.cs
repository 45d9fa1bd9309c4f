namespace BC;

/// <summary>What a role may do in the back office; the sidebar shows an entry only to a user whose roles grant its permission.</summary>
public enum Permission
{
	ManifestPlanning,
	ManagePersons,
	MergePersons,
	ManageRotations,
	StaffPayment,
	CheckoutCustomers,
	ManageOrders,
	ManageSchedule,
	MassAppointmentCancellation,
	BusinessInvoiceBackend,
	ManagePlanes,
	ManageProductCatalog,
	ManageCashRegisters,
	ManageLocations,
	ManageHolidays,
	ManageExpirationRules,
	ManageTaxRates,
	ManageDiscounts,
	ManageTags,
	ManageUpsellButtons,
	ManageTransferSystems,
	ManageConfig,
	Reports
}
