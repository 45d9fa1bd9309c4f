/*
 * Builds the back-office screen: a sidebar menu on one side and a main content area showing
 * whichever feature controller is active. One instance of each feature controller lives for the
 * lifetime of this object, so every menu entry and navigation method reuses the same controller
 * state. The constructor chooses the first view from the customer's product flags. The menu is
 * assembled by chained iterator methods that check customer flags and the current user's
 * permissions. The public GoTo and Sell methods first give the target controller its order or
 * person and only then switch the content, so the view renders with that input already set.
 */
using ACL.ContextComponents.UserManagement.BC;
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ContextComponents.UserManagement.UI.Controllers;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Components.MenuClasses;
using ACL.MUI.Components.SidebarModule;
using ACL.MUI.Controller;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Manifest.HalfSheet;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.Person;
using BC.Products;
using BC.Team;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Email;
using MainApp.Billing.Controller;
using MainApp.Controller.Backend;
using MainApp.Controller.Backend.TransferSystem;
using MainApp.Controller.ProductView;
using MainApp.Manifest.Controller.Backend;
using MainApp.Manifest.Controller.Backend.ConfigView;
using MainApp.Manifest.Controller.Backend.HalfSheetView;
using MainApp.Manifest.Controller.Backend.ManifestView;
using MainApp.Manifest.Controller.Backend.PersonView;
using MainApp.Webshop.Controller.Backend;
using MainApp.Webshop.Controller.Backend.Config;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using MainApp.Webshop.Controller.Backend.Planning;
using MainApp.Webshop2.Controller;
using MainApp.Webshop2.Controller.MobileView;



namespace MainApp.Controller;

using CheckoutController = Manifest.Controller.Backend.CheckoutController;

/// <summary>
///     Defines the main sidebar and the main content.
/// </summary>
internal class BackendController : BaseSidebarController
{
    private readonly CheckoutController CheckoutController = new();
    private readonly ProductController ProductController = new();
    private readonly TaxRateController TaxRateController = new();
    /// <summary>
    /// Adds a Person column to the user table: each user ID is looked up in the person projection,
    /// and the cell shows the person's nick, last name or organisation text, or null when no person
    /// matches that ID.
    /// </summary>
    private readonly UserController UserController = new(new TableComponent<UserProjection.UserEntry>.BaseColumn[] { new TableComponent<UserProjection.UserEntry>.TextColumn(Tr.Person, u => Projection<PersonProjection>.Instance[u.UserID]?.NickLastNameOrganization, 30) });
    private readonly RoleController<BC.Permission> RoleController = new();

    private readonly ProductQuickSelectController ProductQuickSelectController = new();

    /// <summary>
    /// The sidebar tile for the signed-in user. It always comes first in the menu and is handed on
    /// unchanged by Reset.
    /// </summary>
    private readonly UserAndLogoutEntry UserAndLogoutEntry;
    private readonly ManifestController ManifestController = new();
    private readonly AircraftController AircraftController = new();
    private readonly PersonController PersonController = new();
    private readonly PersonMergeController PersonMergeController = new();
    private readonly TeamController TeamController = new();
    private readonly Manifest.Controller.Backend.ConfigView.ConfigController ManifestConfigController = new();
    private readonly AttendanceController AttendanceController = new();
    private readonly WorkRotationOverviewController WorkRotationOverviewController = new();
    private readonly WorkCompensationController WorkCompensationController = new();
    private readonly Manifest.Controller.Backend.ReportController ManifestReportController = new();
    private readonly WebshopHalfSheetController HalfSheetController = new();
    private readonly AffCheckInController AffCheckInController = new();
    private readonly CashRegisterController CashRegisterController = new();
    private readonly AccountBalanceTransferController AccountBalanceTransferController = new();
    private readonly GroundSchoolController GroundSchoolController = new();
    private readonly PersonUnpaidJumpsController PersonUnpaidJumpsController = new();
    private readonly JumpSearchController JumpSearchController = new(default, default);


    private readonly PackageController PackageController = new();
    private readonly PlanningOrchestrator Planningorchestrator = new();
    private readonly Orchestrator Orders = new();
    private readonly StatisticController StatisticController = new();
    private readonly PrintableDayView PrintableDayView = new(Webshop.Controller.Backend.Orchestrator.Type.Tandem, null);
    private readonly Webshop.Controller.Backend.Config.ConfigController WebshopConfigController = new();
    private readonly DiscountController DiscountController = new();
    private readonly TandemCheckout TandemCheckout = new();
    private readonly LocationController LocationController = new();
    private readonly HolidayCalendarController HolidayCalendarController = new();
    private readonly TransferSystemController TransferSystemController = new();
    private readonly EmailSmsController EmailSmsController = new();
    private readonly Webshop.Controller.Backend.ReportController WebshopReportController = new();
    private readonly ExpirationDateController ExpirationDateController = new();
    private readonly PaymentOverviewController PaymentOverviewController = new();
    private readonly TagController TagController = new();
    private readonly MaryController MobileTicketBooking = new(VoucherType.Ticket);
    private readonly MaryController MobileVoucherBooking = new(VoucherType.Voucher);
    private readonly BaseMobileOrderView MobileOrderView = new();


    /// <summary>
    /// In the code shown here this is only stored and then passed back in by Reset.
    /// </summary>
    private readonly BackendMode Mode;
    private readonly BusinessInvoiceController InvoiceController = new();
    private readonly TandemCheckoutButtonController TandemCheckoutButtonController = new();

    /// <summary>
    /// Passed to the containers as a delegate rather than a bool, so the config is read each time
    /// the delegate is called, not once when the menu is built.
    /// </summary>
    private bool ShowSubItems() => !Projection<ConfigProjection>.Instance.UiConfig.HideSidebarSubMenuIcons;

    /// <summary>
    /// Non-manifest customers start on the bookings view. Manifest customers start on the manifest
    /// view, even if they also have the webshop, because the IsManifestCustomer check wins.
    /// </summary>
    public BackendController(UserAndLogoutEntry tile, BackendMode backendMode)
    {
        UserAndLogoutEntry = tile;
        Mode = backendMode;

        if (!Application.Instance.IsManifestCustomer)
            SetOrdersAsContent();
        else
            SetContent(ManifestController.Render, ManifestController.RenderHeader, ManifestController.RenderLoadTimeline);
    }

    /// <summary>
    /// Builds a fresh controller with the same tile and mode, so every feature controller starts
    /// over with empty state. The caller must swap its reference to the returned instance, because
    /// this instance is left as it is.
    /// </summary>
    public BackendController Reset() => new(UserAndLogoutEntry, Mode);

    /// <summary>
    /// Returns false when nobody is signed in, so every entry gated by a permission stays
    /// unavailable until a user exists.
    /// </summary>
    private static bool HasPermission(BasePermission permission)
    {
        return UserProjection.CurrentUser?.HasPermission(permission) ?? false;
    }

    /// <summary>
    /// Shows the bookings view with its top and bottom bars. It is shared by the constructor, the
    /// Booking menu entry and the two methods that navigate into an order.
    /// </summary>
    private void SetOrdersAsContent() => SetContent(Orders.Render, Orders.RenderTopBar, Orders.RenderBottomBar);

    /// <summary>
    /// The person is set before the content is switched, so the checkout's first render already has
    /// that person.
    /// </summary>
    public void GoToCheckout(AggregateID<BC.Person.Person> personID)
    {
        CheckoutController.PersonID = personID;
        SetContent(CheckoutController.Render);
    }

    /// <summary>
    /// Selects the order and item inside the bookings controller, then shows the bookings view.
    /// </summary>
    public void GoToTandemBooking(AggregateID<Order> orderID, AggregateID<OrderItem> orderItemID)
    {
        Orders.SetOrder(orderID, orderItemID);
        SetOrdersAsContent();
    }

    /// <summary>
    /// Starts a new order from an existing item. The contact is worked out first, then the order
    /// form is reset with null, and only after that are the contact and products placed on
    /// CurrentOrderForm; calling CurrentOrderForm before the reset would use the earlier form. The
    /// location comes from the source item's location entry, or a default ID when that item has
    /// none. The source item's ID is passed along with the products.
    /// </summary>
    public void SellInNewOrder(OrderItemEntry orderItemEntry, AggregateID<BC.Billing.ProductCatalog.Product>[] productIDs)
    {
        var contact = GetContactForNewOrder(orderItemEntry);
        Orders.State.SetOrderForm(null);
        Orders.State.CurrentOrderForm.SetContact(contact);
        Orders.State.CurrentOrderForm.AddItems(contact, Projection<BC.Location.LocationProjection>.Instance[orderItemEntry.OrderItem.OrderItemID]?.Info.LocationID ?? new(), productIDs, orderItemEntry.OrderItem.OrderItemID);
        SetOrdersAsContent();
    }

    /// <summary>
    /// Picks the contact for a follow-up order from up to three sources: the order's contact, the
    /// item's own contact (only for single-contact items) and a waiver contact reached through the
    /// item's half sheet. If none of these resolves, it falls back to a default contact in the
    /// default language.
    /// </summary>
    private static ContactInfo GetContactForNewOrder(OrderItemEntry orderItemEntry)
    {
        var orderEntry = orderItemEntry.GetOrderEntry();
        var orderContact = orderEntry?.Order.Contact;
        var itemContact = (orderItemEntry.OrderItem as BC.OrderItems.ISingleContactItem)?.Contact;
        var contact = ContactInfo.Default(Local.DefaultLanguage);

        // The half sheet is found through the webshop order and item pair. When there is no half
        // sheet, or it is not a HalfsheetInfo, the school tandem lookup uses a default waiver ID.
        var halfSheetEntry = Projection<HalfSheetProjection>.Instance[new BC.Manifest.WebshopOrderLink(orderItemEntry.OrderID, orderItemEntry.OrderItem.OrderItemID)];
        var schoolTandem = Projection<SchoolTandemProjection>.Instance[(halfSheetEntry?.HalfSheet as HalfsheetInfo)?.WaiverID ?? default];

        var waiverEntry = schoolTandem?.WaiverEntry;
        ContactInfo? waiverContact = null;
        // The waiver contact is only built when a waiver entry exists. Its two null slots are left
        // unfilled from the waiver.
        if (waiverEntry != null)
            waiverContact = new(waiverEntry.FirstName, waiverEntry.LastName, null, waiverEntry.EMail, waiverEntry.HomePhoneNumber, waiverEntry.WorkPhoneNumber,
                waiverEntry.StreetAddress, null, waiverEntry.DateOfBirth, waiverEntry.ZipCode, waiverEntry.City, waiverEntry.Country, waiverEntry.State, Local.DefaultLanguage);

        // Example: for an item contact whose names differ from the orderer's, on an order with 3
        // items, the waiver contact is used if there is one, else the item contact. On a 1-item
        // order, or when the names match, the waiver contact is used only if its email is not
        // blank, else the order contact. A null order entry gives a null count, which is not equal
        // to 1, so it follows the multi-item path.
        var bindingContact = itemContact != null && !RightsholderEqualsOrderer(itemContact, ref orderContact) && orderEntry?.OrderItemCount != 1 // if it is the only item, use the contact from the order
            ? waiverContact ?? itemContact
            : !string.IsNullOrWhiteSpace(waiverContact?.EMail)
                ? waiverContact
                : orderContact;

        // bindingContact can still be null, for example when the order has no contact and there is
        // no waiver with an email. In that case the default contact is returned.
        return bindingContact ?? contact;
    }

    /// <summary>
    /// Treats the item's rights holder as the orderer when both first name and last name are equal
    /// by exact string comparison. A null order contact compares its names as null.
    /// </summary>
    private static bool RightsholderEqualsOrderer(ContactInfo contact, ref OrderContactInfo? orderContact)
    {
        bool firstNameMatches = contact.FirstName == orderContact?.FirstName;
        bool lastNameMatches = contact.LastName == orderContact?.LastName;
        
        // At least one name must be non-empty, so two contacts with both names empty (or null)
        // never count as the same person. Example: "" and "" against "" and "" gives false.
        return firstNameMatches && lastNameMatches && (!string.IsNullOrEmpty(contact.FirstName) || !string.IsNullOrEmpty(contact.LastName));
    }

    /// <summary>
    /// Like GoToCheckout, the order and item are set on the tandem checkout before it becomes the
    /// content.
    /// </summary>
    public void GoToTandemCheckout(AggregateID<Order> orderID, AggregateID<OrderItem> orderItemID)
    {
        TandemCheckout.SetOrder(orderID, orderItemID);
        SetContent(TandemCheckout.Render, TandemCheckout.RenderHeader);
    }

    /// <summary>
    /// The sidebar gets the menu plus a getter and a setter for Content, so clicks in the sidebar
    /// and calls here both go through the same SetContent path.
    /// </summary>
    protected override SidebarModule CreateSidebar()
    {
        return new(GetMenuEntries(), () => Content, newContent => SetContent(newContent));
    }

    /// <summary>
    /// Fixes the order of the top-level menu: the user tile, then manifest, checkout, webshop,
    /// setup, reports and settings. Setup and Settings are appended as single containers and are
    /// always present, while the other groups may yield nothing.
    /// </summary>
    private IEnumerable<IMenuElement> GetMenuEntries()
    {
        return Tools.Yield(UserAndLogoutEntry)
            .Concat(ManifestFeatures())
            .Concat(GetCheckoutEntry())
            .Concat(GetWebshopFeatures())
            .Append(GetSetupEntry())
            .Concat(GetReportEntry())
            .Append(GetSettingsEntry());
    }

    /// <summary>
    /// Yields nothing for non-manifest customers. In each MenuEntry, the first lambda compares
    /// Content with that controller's Render delegate, the second switches to that view with its
    /// header parts, and the optional third decides availability.
    /// </summary>
    private IEnumerable<IMenuElement> ManifestFeatures()
    {
        if (!Application.Instance.IsManifestCustomer)
            yield break;

        // The last argument supplies a badge count from the manifest controller.
        yield return new MenuEntry(Tr.Manifest, "fas fa-plane-departure", () => (Content == ManifestController.Render), () => SetContent(ManifestController.Render, ManifestController.RenderHeader, ManifestController.RenderLoadTimeline), () => HasPermission(BC.Permission.ManifestPlanning), ManifestController.GetBadgeCount);
        // The whole check-in group requires ManagePersons. Each sub-entry is further gated by a
        // manifest program or config flag rather than a permission; attendance is shown unless it
        // is disabled.
        yield return new ExpandableEntryContainer(InternationalString.T("Check-in", "Check-in"), "far fa-check-square", new IMenuElement[]
        {
            new MenuEntry(Tr.Attendance, "fas fa-user-check", () => (Content == AttendanceController.Render), () => SetContent(AttendanceController.Render, AttendanceController.RenderFilter), () => !Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig.DisableAttendance),
            new MenuEntry(Tr.Tandem, "fas fa-hourglass-start", () => (Content == HalfSheetController.Render), () => SetContent(HalfSheetController.Render, HalfSheetController.RenderButtons), () => Projection<BC.Manifest.Config.ConfigProjection>.Instance.ProgramConfig.Halfsheet.UseHalfsheets),
            new MenuEntry(Tr.Aff, "fas fa-hourglass-half", () => (Content == AffCheckInController.Render), () => SetContent(AffCheckInController.Render, AffCheckInController.RenderTopBar), () => Projection<BC.Manifest.Config.ConfigProjection>.Instance.ProgramConfig.AffCheckIn.UseAffCheckIn),
            new MenuEntry(Tr.GroundSchool, "fas fa-hourglass-end", () => (Content == GroundSchoolController.Render), () => SetContent(GroundSchoolController.Render, GroundSchoolController.RenderHeader), () => Projection<BC.Manifest.Config.ConfigProjection>.Instance.ProgramConfig.GroundSchool.UseGroundSchool)
        }, () => HasPermission(BC.Permission.ManagePersons), ShowSubItems);
        yield return new MenuEntry(Tr.Persons, "fas fa-id-card", () => (Content == PersonController.Render), () => SetContent(PersonController.Render, PersonController.RenderHeader), () => HasPermission(BC.Permission.ManagePersons));
        // This container has no predicate of its own. Each sub-entry checks its own permission
        // instead: rotations for one, staff payment for the other.
        yield return new ExpandableEntryContainer(InternationalString.T("Work", "Work"), "fas fa-hand-holding-usd", new IMenuElement[]
        {
            new MenuEntry(Tr.Rotation, "fas fa-sync", () => (Content == WorkRotationOverviewController.Render), () => SetContent(WorkRotationOverviewController.Render, WorkRotationOverviewController.RenderHeader), () => HasPermission(BC.Permission.ManageRotations)),
            new MenuEntry(Tr.Compensation, "fas fa-dollar-sign", () => (Content == WorkCompensationController.Render), () => SetContent(WorkCompensationController.Render, WorkCompensationController.RenderButtons, RenderHelper.RenderTimeScopeLegend), () => HasPermission(BC.Permission.StaffPayment))
        }, null, ShowSubItems);
    }

    /// <summary>
    /// The checkout group appears for the two customers listed here or for any manifest customer.
    /// Its items depend on the product flags, so a listed customer that has neither flag gets a
    /// container with no items.
    /// </summary>
    private IEnumerable<IMenuElement> GetCheckoutEntry()
    {
        var customers = new[] { Customers.Telmerio, Customers.Sysavia };
        if (customers.Contains(Application.Instance.Customer) || Application.Instance.IsManifestCustomer)
            yield return new ExpandableEntryContainer(Tr.Checkout, "fas fa-cash-register", CheckoutItems(), () => HasPermission(BC.Permission.CheckoutCustomers), ShowSubItems);

        IEnumerable<IMenuElement> CheckoutItems()
        {
            if (Application.Instance.IsManifestCustomer)
                yield return new MenuEntry(InternationalString.T("Manifest", "Manifest"), "fas fa-cash-register", CheckoutController.Render);
            if (Application.Instance.IsWebshopCustomer)
                yield return new MenuEntry(InternationalString.T("Tandem", "Tandem"), "fas fa-cash-register", () => (Content == TandemCheckout.Render), () => SetContent(TandemCheckout.Render, TandemCheckout.RenderHeader));
        }
    }

    /// <summary>
    /// Yields nothing for non-webshop customers.
    /// </summary>
    private IEnumerable<IMenuElement> GetWebshopFeatures()
    {
        if (!Application.Instance.IsWebshopCustomer)
            yield break;

        // The badge counts the email projection entries that are flagged as needing attention, and
        // it is shown on the Booking entry.
        yield return new MenuEntry(Translation.Booking, "fas fa-atlas", () => (Content == Orders.Render), SetOrdersAsContent, () => HasPermission(BC.Permission.ManageOrders), () => Projection<EmailProjection>.Instance.Where(e => e.NeedsAttention).Count());
        yield return new MenuEntry(Translation.Schedule, "fas fa-calendar-alt", () => (Content == Planningorchestrator.Render), () => SetContent(Planningorchestrator.Render, Planningorchestrator.RenderHeader, Planningorchestrator.RenderFooter), () => HasPermission(BC.Permission.ManageSchedule));
        // Shown only when the user has the business-invoice permission and business invoicing is
        // enabled in the general config.
        yield return new MenuEntry(InternationalString.T("Business", "Geschäftlich"), "fas fa-file-invoice-dollar", () => (Content == InvoiceController.Render), () => SetContent(InvoiceController.Render, InvoiceController.RenderHeader), () => HasPermission(BC.Permission.BusinessInvoiceBackend) && Projection<ConfigProjection>.Instance.GeneralConfig.BusinessInvoiceSetting.IsEnabled);
        // Leaves out the Email & SMS entry for one customer. For everyone else it is gated by the
        // mass appointment cancellation permission.
        if (Application.Instance.Customer != Customers.DaltaTra)
            yield return new MenuEntry(InternationalString.T("Email & SMS", "Email & SMS"), "fas fa-envelope", () => (Content == EmailSmsController.Render), () => SetContent(EmailSmsController.Render, EmailSmsController.RenderHeader, EmailSmsController.RenderLegend), () => HasPermission(BC.Permission.MassAppointmentCancellation));
    }

    /// <summary>
    /// The container has no predicate of its own, so what is available depends on each item's own
    /// check.
    /// </summary>
    private IMenuElement GetSetupEntry()
    {
        return new ExpandableEntryContainer(InternationalString.T("Setup", "Setup"), "fas fa-wrench", GetSetupItems(), null, ShowSubItems);
    }

    /// <summary>
    /// The items are mixed: manifest-only ones first, then shared ones, with webshop-only items in
    /// between. Cash register and person merge are also hidden for one specific customer.
    /// </summary>
    private IEnumerable<IMenuElement> GetSetupItems()
    {
        if (Application.Instance.IsManifestCustomer)
            yield return new MenuEntry(Tr.AircraftPlural, "fas fa-plane", AircraftController.Render, () => HasPermission(BC.Permission.ManagePlanes));
        if (Application.Instance.IsManifestCustomer)
            yield return new MenuEntry(Tr.Teams, "fas fa-user-friends", TeamController.Render, () => HasPermission(BC.Permission.ManagePersons));
        if (Application.Instance.IsManifestCustomer)
            yield return new MenuEntry(Tr.Checkout, "fas fa-cash-register", () => (Content == ProductQuickSelectController.RenderEdit), () => SetContent(ProductQuickSelectController.RenderEdit, ProductQuickSelectController.RenderHeader), () => HasPermission(BC.Permission.ManageProductCatalog));

        yield return new MenuEntry(Tr.CashRegister, "fas fa-cash-register", CashRegisterController.Render, () => HasPermission(BC.Permission.ManageCashRegisters) && Application.Instance.Customer != Customers.AlvaTro);
        if (Application.Instance.IsWebshopCustomer)
            yield return new MenuEntry(Translation.Location, "fas fa-map-marker-alt", () => (Content == LocationController.Render), () => SetContent(LocationController.Render, LocationController.RenderHeader), () => HasPermission(BC.Permission.ManageLocations));
        if (Application.Instance.IsWebshopCustomer)
            yield return new MenuEntry(Tr.Holidays, "fas fa-glass-cheers", () => (Content == HolidayCalendarController.Render), () => SetContent(HolidayCalendarController.Render, HolidayCalendarController.RenderHeader), () => HasPermission(BC.Permission.ManageHolidays));
        if (Application.Instance.IsWebshopCustomer)
            yield return new MenuEntry(Translation.ExpirationDateMenuEntry, "fas fa-calendar-times", ExpirationDateController.Render, () => HasPermission(BC.Permission.ManageExpirationRules));
        yield return new MenuEntry(Translation.TaxRate, "fas fa-percent", TaxRateController.Render, () => HasPermission(BC.Permission.ManageTaxRates));
        yield return new MenuEntry(Translation.Products, "fas fa-boxes", () => (Content == ProductController.Render), () => SetContent(ProductController.Render, ProductController.RenderHeader, RenderHelper.RenderTimeScopeLegend), () => HasPermission(BC.Permission.ManageProductCatalog));
        if (Application.Instance.IsWebshopCustomer)
            yield return new MenuEntry(InternationalString.T("Discount", "Discount"), "fas fa-percentage", () => (Content == DiscountController.Render), () => SetContent(DiscountController.Render, DiscountController.RenderHeader, RenderHelper.RenderTimeScopeLegend), () => HasPermission(BC.Permission.ManageDiscounts));
        yield return new MenuEntry(InternationalString.T("Tags", "Tags"), "fas fa-tags", () => (Content == TagController.Render), () => SetContent(TagController.Render, TagController.RenderHeader), () => HasPermission(BC.Permission.ManageTags));
        yield return new MenuEntry(InternationalString.T("Merge persons", "Personen zusammenfügen"), "fas fa-user-friends", PersonMergeController.Render, () => HasPermission(BC.Permission.MergePersons) && Application.Instance.Customer != Customers.AlvaTro);
        yield return new MenuEntry(Translation.Users, "fas fa-users", UserController.Render, () => HasPermission(BasePermission.ManageUsers));
        yield return new MenuEntry(Translation.Roles, "fas fa-user-tag", RoleController.Render, () => HasPermission(BasePermission.ManageRoles));
        yield return new MenuEntry(InternationalString.T("Packages", "Pakete"), "fas fa-cubes", () => (Content == PackageController.Render), () => SetContent(PackageController.Render, PackageController.RenderHeader), () => HasPermission(BC.Permission.ManageProductCatalog));
        if (Application.Instance.IsWebshopCustomer)
            yield return new MenuEntry(InternationalString.T("Upsellbuttons", "Tandemkasse"), "fas fa-cash-register", () => (Content == TandemCheckoutButtonController.Render), () => SetContent(TandemCheckoutButtonController.Render, TandemCheckoutButtonController.RenderHeader), () => HasPermission(BC.Permission.ManageUpsellButtons));
        yield return new MenuEntry(InternationalString.T("_Transfer"), "fas fa-exchange-alt", TransferSystemController.Render, () => HasPermission(BC.Permission.ManageTransferSystems));
    }

    /// <summary>
    /// For one customer, the report items go straight into the top-level menu with no container.
    /// That also skips the container's Reports permission check, so items without their own check,
    /// such as the manifest report, are offered to that customer without it.
    /// </summary>
    private IEnumerable<IMenuElement> GetReportEntry()
    {
        if (Application.Instance.Customer == Customers.AlvaTro)
        {
            foreach (var entry in GetReportItems())
                yield return entry;
        }
        else
            yield return new ExpandableEntryContainer(Translation.Reports, "fas fa-chart-pie", GetReportItems(), () => HasPermission(BC.Permission.Reports), ShowSubItems);
    }

    /// <summary>
    /// For that same customer, the webshop report is labelled "Downloads" instead of "Webshop".
    /// </summary>
    private IEnumerable<IMenuElement> GetReportItems()
    {
        var webshopTitle = Application.Instance.Customer == Customers.AlvaTro ? "Downloads" : "Webshop";

        // The printable day view and the statistics are offered to only one customer, and have no
        // permission predicate of their own.
        if (Application.Instance.Customer == Customers.TakeOff)
        {
            yield return new MenuEntry(Translation.DayView, "fas fa-table", () => (Content == PrintableDayView.Render), () => SetContent(PrintableDayView.Render, PrintableDayView.RenderHeader));
            yield return new MenuEntry(Translation.Statistic, "fas fa-chart-bar", () => (Content == StatisticController.Render), () => SetContent(StatisticController.Render, StatisticController.RenderHeader));
        }

        if (Application.Instance.IsManifestCustomer)
            yield return new MenuEntry(InternationalString.T("Manifest", "Manifest"), "fas fa-download", () => (Content == ManifestReportController.Render), () => SetContent(ManifestReportController.Render, ManifestReportController.RenderHeader));
        if (Application.Instance.IsWebshopCustomer)
            yield return new MenuEntry(InternationalString.T(webshopTitle, webshopTitle), "fas fa-download", () => (Content == WebshopReportController.Render), () => SetContent(WebshopReportController.Render, WebshopReportController.RenderHeader), () => HasPermission(BC.Permission.Reports));

        yield return new MenuEntry(Translation.Payments, "fas fa-dollar-sign", () => (Content == PaymentOverviewController.Render), () => SetContent(PaymentOverviewController.Render, PaymentOverviewController.RenderHeader), () => HasPermission(BC.Permission.Reports));
        // These three manifest reports carry no permission predicate. They rely on the container's
        // Reports check, which applies except on the flattened path described above.
        if (Application.Instance.IsManifestCustomer)
        {
            yield return new MenuEntry(Tr.Unpaid, "fas fa-search-dollar", () => (Content == PersonUnpaidJumpsController.Render), () => SetContent(PersonUnpaidJumpsController.Render, PersonUnpaidJumpsController.RenderHeader));
            yield return new MenuEntry(Tr.JumpSearch, "fas fa-search", () => (Content == JumpSearchController.Render), () => SetContent(JumpSearchController.Render, JumpSearchController.RenderHeader));
            yield return new MenuEntry(Tr.Transfers, "fas fa-exchange-alt", () => (Content == AccountBalanceTransferController.Render), () => SetContent(AccountBalanceTransferController.Render, AccountBalanceTransferController.RenderHeader));
        }
    }

    /// <summary>
    /// Like Setup, this container has no predicate. Both items inside it require ManageConfig.
    /// </summary>
    private IMenuElement GetSettingsEntry()
    {
        return new ExpandableEntryContainer(InternationalString.T("Settings", "Einstellungen"), "fas fa-cogs", GetSettingsItems(), null, ShowSubItems);
    }

    /// <summary>
    /// Each title names its product only when the customer has both products, so the two entries
    /// can be told apart. Example: a manifest-only customer sees a single entry titled "Config"; a
    /// customer with both sees "Manifest" and "Webshop".
    /// </summary>
    private IEnumerable<IMenuElement> GetSettingsItems()
    {
        var manifestTitle = Application.Instance.IsWebshopCustomer ? "Manifest" : "Config";
        var webshopTitle = Application.Instance.IsManifestCustomer ? "Webshop" : "Config";

        if (Application.Instance.IsManifestCustomer)
            yield return new MenuEntry(InternationalString.T(manifestTitle, manifestTitle), "fas fa-cog", () => (Content == ManifestConfigController.Render), () => SetContent(ManifestConfigController.Render, ManifestConfigController.RenderButtons), () => HasPermission(BC.Permission.ManageConfig));

        if (Application.Instance.IsWebshopCustomer)
            yield return new MenuEntry(InternationalString.T(webshopTitle, webshopTitle), "fas fa-cog", () => (Content == WebshopConfigController.Render), () => SetContent(WebshopConfigController.Render, WebshopConfigController.RenderButtons), () => HasPermission(BC.Permission.ManageConfig));
    }

    /// <summary>
    /// Tells the desktop mode from the mobile mode. The explicit values 0 and 1 fix the underlying
    /// numbers.
    /// </summary>
    public enum BackendMode
    {
        Desktop = 0,
        Mobile = 1
    }
}
