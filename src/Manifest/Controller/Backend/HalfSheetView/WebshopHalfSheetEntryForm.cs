/*
 * Backs a half-sheet entry form tied to a webshop order, either editing an existing tandem booking
 * or creating a walk-in from a school tandem waiver. The booking, selected product, package,
 * altitude, level and discount are kept in edit fields. Changing the level re-checks the product
 * against the valid tandem products, and changing the product moves the package selection to that
 * product's default package group. From the current field values it builds a walk-in ticket, or a
 * batch of commands that either turns a voucher into a new paid ticket order or changes an
 * existing ticket in place. It also renders the booking contact and marks every value that differs
 * from the waiver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.Sys;
using ACL.MUI.Components;
using ACL.MUI.Form;
using static ACL.MUI.Tools;
using ACL.UI.React;
using BC;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Manifest;
using BC.Manifest.HalfSheet;
using BC.Manifest.SchoolTandem;
using BC.OrderItems;
using BC.Package.PackageGroup;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Helpers;
using MainApp.Webshop.Controller.CustomFrontends;
using static BC.Tr;
using ACL.MUI;
using ACL.Units;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

internal class WebshopHalfSheetEntryForm : HalfSheetEntryForm
{
    /// <summary>
    /// Backing field for Booking. The constructors write it directly, so the setter's syncing of
    /// package, altitude, level, product and discount does not run during construction.
    /// </summary>
    private BC.Billing.Order.OrderItemEntry? _Booking;
    /// <summary>
    /// Product the booking started with. SelectedProductID's default is a lambda that reads this
    /// field, so updating it in the Booking setter also changes what the default resolves to.
    /// </summary>
    private AggregateID<BC.Billing.ProductCatalog.Product> OriginalProductID;
    private readonly EditField<AggregateID<BC.Billing.ProductCatalog.Product>> SelectedProductID;

    /// <summary>
    /// Looks up the order item through the half-sheet's webshop link. A link of another type falls
    /// back to the default ID, and the lookup may then find no booking, which makes the form a
    /// walk-in.
    /// </summary>
    public WebshopHalfSheetEntryForm(AggregateID<HalfSheet> halfSheetID, HalfsheetInfo halfSheet) : base(halfSheetID, halfSheet)
    {
        // Created once here so OrderID stays stable across calls while there is no booking.
        NewOrderID = AggregateID<Order>.Create();
        _Booking = Projection<OrderProjection>.Instance[(halfSheet.OrderLink as WebshopOrderLink)?.OrderItemID ?? default];
        InitialBooking = _Booking;
        var baseTandemOrderItem = InitialBooking?.OrderItem as BaseTandemOrderItem;
        // Uses the booked camera package when the booking is a tandem item, otherwise the webshop
        // default package group.
        PackageSelection = baseTandemOrderItem == null
            ? new(Projection<PackageGroupProjection>.Instance.WebshopDefault()?.PackageGroupID ?? default)
            : new(baseTandemOrderItem.TandemInfo.CameraPackage);
        OriginalProductID = InitialBooking?.OrderItem.ProductID ?? default;
        SelectedProductID = new(() => OriginalProductID);
        // Handlers are attached before RegisterForms, so later edits to level and product are
        // observed.
        SetChangedHandlers();
        RegisterForms(PackageSelection);
    }

    /// <summary>
    /// Waiver-based entry with no booking: InitialBooking stays null and CreatingWalkIn is true.
    /// </summary>
    public WebshopHalfSheetEntryForm(SchoolTandemEntry waiver) : base(waiver)
    {
        NewOrderID = AggregateID<Order>.Create();
        PackageSelection = new(Projection<PackageGroupProjection>.Instance.WebshopDefault()?.PackageGroupID ?? default);
        // First tandem product valid now at the current level, or the default ID if none is valid.
        OriginalProductID = GetProductIDs(ACL.Sys.Time.NowLocal).FirstOrDefault();
        SelectedProductID = new(() => OriginalProductID);
        SetChangedHandlers();
        RegisterForms(PackageSelection);
    }

    protected override PackageSelection PackageSelection { get; }
    public BC.Billing.Order.OrderItemEntry? Booking
    {
        get => _Booking;
        // Clearing the booking resets the package. A booking that is not a tandem item with tandem
        // info leaves every other field unchanged.
        set
        {
            _Booking = value;
            if (Booking == null)
            {
                OriginalPackage = null;
                PackageSelection.Reset();
            }
            else if (Booking.OrderItem is BaseTandemOrderItem baseTandemOrderItem &&
                
                baseTandemOrderItem.TandemInfo is {} tandemInfo)
            {
                OriginalPackage = tandemInfo.CameraPackage;
                PackageSelection.SetNewDefaultValue(tandemInfo.CameraPackage);
                Altitude.Value = tandemInfo.Altitude;
                Level.Value = tandemInfo.TandemLevel;
                OriginalProductID = baseTandemOrderItem.ProductID;
                // The assignment can fire the ValueChanged handler from SetChangedHandlers, which
                // points PackageSelection at this product's webshop default package group.
                SelectedProductID.Value = OriginalProductID;
                // Takes the first percent-discount modifier. A non-modifiable value info or no
                // such modifier leaves no discount (default ID).
                DiscountID.Value = (baseTandemOrderItem.ValueInfo as ModifyableValueInfo)?.Modifiers
                   .FirstOrDefault(m => m.Alteration.ModificationType == ModificationType.PercentDiscount)?.ModificationID ?? default;
            }
        }
    }

    public BC.Billing.Order.OrderItemEntry? InitialBooking { get; }

    /// <summary>
    /// An existing booking's IDs take precedence, and the IDs generated at construction are used
    /// for walk-ins.
    /// </summary>
    private AggregateID<Order> OrderID => Booking?.OrderID ?? NewOrderID;
    private readonly AggregateID<Order> NewOrderID;
    private AggregateID<OrderItem> OrderItemID => Booking?.OrderItem.OrderItemID ?? NewOrderItemID;
    private readonly AggregateID<OrderItem> NewOrderItemID = AggregateID<OrderItem>.Create();
    /// <summary>
    /// Defaults to the UTC time the form was created and can be overwritten by the caller.
    /// </summary>
    public DateTimeOffset GroupID { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Counts as having gone to class at full tandem level, or whenever the order item was
    /// rain-checked.
    /// </summary>
    protected override bool WentToClass => Level.Value == TandemLevel.Full || WasRainChecked;
    /// <summary>
    /// Lets the compiler treat Booking as non-null wherever this is false, which
    /// RenderBookingContact relies on.
    /// </summary>
    [MemberNotNullWhen(false, nameof(Booking))]
    protected override bool CreatingWalkIn => Booking == null;

    /// <summary>
    /// False when the location projection has no entry for the order item.
    /// </summary>
    protected override bool WasRainChecked => Projection<LocationProjection>.Instance[OrderItemID]?.WasRainChecked ?? false;
    /// <summary>
    /// The base check is only required when the order actually has a credit card payment to verify.
    /// </summary>
    protected override bool NeedsCreditCardCheck => base.NeedsCreditCardCheck && CreditCardPayment != null;

    /// <summary>
    /// The most recent credit card payment on the booking's order, or null without a booking or
    /// such payment.
    /// </summary>
    private PaymentProjection.PaymentEntry? CreditCardPayment => Booking?.GetOrderEntry()?.Payments.LastOrDefault(p => p.PaymentInfo.PaymentMethod == BC.Billing.Payment.PaymentMethod.CreditCard);

    public void SetOverrideLink(WebshopOrderLink link) => OverrideLink = link;
    /// <summary>
    /// When set, GetOrderLink returns this link instead of building one from the order IDs.
    /// </summary>
    private BC.Manifest.WebshopOrderLink? OverrideLink;

    /// <summary>
    /// Returns null when the order item is not in the projection (as for an unsaved walk-in) or is
    /// neither a tandem voucher nor a ticket. The out IDs are filled only in the voucher case and
    /// stay default otherwise.
    /// </summary>
    public ICommand? GetOrderItemChangeCommand(out AggregateID<Order> newOrderID, out AggregateID<OrderItem> newOrderItemID)
    {
        newOrderID = default;
        newOrderItemID = default;
        List<ICommand> commands = [];
        var orderItem = Projection<OrderProjection>.Instance[OrderItemID];
        if (orderItem == null)
            return null;
        
        if (orderItem.OrderItem is TandemVoucherOrderItem voucherOrderItem)
        {
            newOrderID = AggregateID<Order>.Create();
            newOrderItemID = AggregateID<OrderItem>.Create();
            // The voucher becomes a fresh ticket that keeps its text, product, tandem info and
            // restrictions. Its expiry is derived from the voucher's own expiry.
            var newOrderItem = new TandemTicketOrderItem(
                newOrderItemID,
                voucherOrderItem.Text,
                voucherOrderItem.ProductID,
                ValueInfo.Default,
                CodeInfo.Default,
                ExpirationDateHelper.GetNewExpiry(VoucherType.Package, voucherOrderItem.ProductID, voucherOrderItem.GetExpiry()),
                GetContact(),
                0,
                voucherOrderItem.TandemInfo,
                voucherOrderItem.MultipleJumpProductID,
                voucherOrderItem.RestrictionInfo);
            var orderInfo = new OrderInfo(GetContact().ToOrderContact(Projection<ConfigProjection>.Instance.EmailConfig.OptOutOfSms()))
                {
                    PointOfSale = PointOfSale.Webshop,
                    OrderType = BC.Billing.Order.OrderType.Shop
                };
            // PrepareOrderItem then overwrites product, price, tandem info and contact with the
            // form's values. The voucher entry is passed for pricing and is null when the cast
            // fails.
            commands.Add(new SubmitOrder(newOrderID, orderInfo, [PrepareOrderItem(newOrderItem, orderItem as ServiceVoucherOrderItemEntry)], 10, Projection<VoucherCodeProvider>.Instance));
            commands.Add(new RequestInvoice(newOrderID));
            // Pays the new order with the voucher's code, referencing the new ticket item.
            commands.Add(new RegisterPayment(
                AggregateID<BC.Billing.Payment.Payment>.Create(),
                new ServiceVoucherPaymentInfo(newOrderID, ACL.Sys.Time.Today, voucherOrderItem.VoucherInfo.Code.Code, newOrderItemID)));
        }
        else if (orderItem.OrderItem is TandemTicketOrderItem ticketOrderItem)
        {
            // A ticket is changed in place on its existing order and then re-invoiced.
            commands.Add(new RequestOrderItemChange(orderItem.OrderID, PrepareOrderItem(ticketOrderItem, null)));
            commands.Add(new RequestInvoice(orderItem.OrderID));
        }
        else
            return null;
        // Commands run as one batch in the order they were added: submit, invoice, then payment
        // for vouchers.
        return new BatchCommand([.. commands]);
    }

    /// <summary>
    /// A selected product that is not a jump product is replaced by the default ID, and the title
    /// then falls back to "Tandem".
    /// </summary>
    public TandemTicketOrderItem GetTandemWalkIn()
    {
        var productID = SelectedProductID.Value;
        var jumpProduct = Projection<ProductCatalogProjection>.Instance[productID]?.Product as JumpProductInfo;
        if (jumpProduct == null)
            productID = default;
        
        var title = jumpProduct?.ProductInfo?.Title ??
                    LocalizableString.T("Tandem");

        var discountEntry = Projection<ModificationProjection>.Instance[DiscountID.Value];
        // At most one alteration is applied: the selected discount, or none.
        var alterationItems = discountEntry == null ? [] : new AlterationItem[] { discountEntry.GetAlterationItem() };

        var valueInfo = BC.Webshop.PriceHelperBC.GetValueInfo(
            productID,
            GetTandemInfo(),
            alterationItems,
            OrderItemID);
        return new TandemTicketOrderItem(
            OrderItemID,
            title,
            productID,
            valueInfo,
            CodeInfo.Default,
            ExpirationDateHelper.GetNewExpiry(VoucherType.Package, productID, default),
            GetContact(),
            0,
            GetTandemInfo(),
            default,
            null)
        {
            PointOfSaleForLastChange = PointOfSale.Webshop
        };
    }

    /// <summary>
    /// Snapshot of the current package, altitude, level and weight fields. Each call builds a new
    /// value.
    /// </summary>
    private TandemInfo GetTandemInfo()
    {
        return new(
            EffectiveSelectedPackage,
            Altitude.Value,
            Level.Value,
            Weight.Value);
    }

    /// <summary>
    /// Name and e-mail always come from the waiver. The phone only comes from the booking's item
    /// contact, and the language from the order contact or else the application default.
    /// </summary>
    public BC.Billing.Order.ContactInfo GetContact()
    {
        var firstName = Waiver.WaiverEntry.FirstName;
        var lastName = Waiver.WaiverEntry.LastName;
        var eMail = Waiver.WaiverEntry.EMail;
        var phone1 = (Booking?.OrderItem as ISingleContactItem)?.Contact?.Phone1;
        return ContactInfo.FromLimitedInfo(firstName, lastName, eMail, phone1,
            Booking?.OrderInfo?.Contact.Language ?? Application.Instance.DefaultLanguage);
    }

    /// <summary>
    /// The override link, when set, wins over the link built from the current order and item IDs.
    /// </summary>
    public override IOrderLink GetOrderLink()
    {
        return OverrideLink ?? new WebshopOrderLink(OrderID, OrderItemID);
    }

    /// <summary>
    /// Without a booking the heading is omitted and the picker is not floated right.
    /// </summary>
    protected override VNode RenderBooking(VNode bookingSelection)
    {
        return 
            DOM.Div(BasicStyles.CardSubChild & BasicStyles.Section,
                // we want to render the datepicker even if there is no booking
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    Booking == null ? null : DOM.H3(Tr.Booking),
                    bookingSelection.WithStyle(Booking == null ? null : Styles.FloatRight)),
                RenderBookingContact());
    }

    /// <summary>
    /// All card fields render empty when there is no credit card payment.
    /// </summary>
    protected override VNode RenderCreditCardCheck()
    {
        var cci = CreditCardPayment?.CreditCardInfo;
        return DOM.Div(
            CheckedCreditCard.Render(Tr.CheckedCreditCard),
            DOM.Row(ACL.NUI.Styles.GapX2,
                DOM.Text(cci?.CardNumberLastDigits),
                DOM.Text(cci?.CardExpiry)
                ),
            DOM.Row(ACL.NUI.Styles.GapX2,
                DOM.Text(cci?.CardHolder),
                DOM.Text(cci?.CardCompany)
                )
        );
    }

    /// <summary>
    /// Options are the tandem products valid right now. Picking one sets SelectedProductID, which
    /// triggers the package-group update.
    /// </summary>
    protected override VNode RenderProductSelection()
    {
        return DropdownPickerComponent<ProductEntry>.Use(
            Projection<ProductCatalogProjection>.Instance[SelectedProductID.Value]?.Product.ProductInfo?.Title?.ToString() ?? ProductNotFound,
            GetProductIDs(ACL.Sys.Time.NowLocal).Select(id => Projection<ProductCatalogProjection>.Instance[id]),
            e => DOM.Text(e.Product.ProductInfo?.Title),
            e => SelectedProductID.Value = e.ProductID
        );
    }

    /// <summary>
    /// Valid tandem products at the default location for the given date, time and current level. A
    /// null result becomes an empty sequence.
    /// </summary>
    private IEnumerable<AggregateID<BC.Billing.ProductCatalog.Product>> GetProductIDs(LocalDateTime appointment)
    {
        return (
            Projection<LocationProjection>.Instance[BC.Location.Location.DefaultLocation]?.Info).AllValidTandemProductIDs(
                appointment.Date,
                VoucherType.Package,
                appointment.Time,
                tandemLevel: Level.Value).EmptyIfNull();
    }

    protected override VNode RenderDiscountSelection()
    {
        // Throwaway item built only so IsModifiable can test each discount against the selected
        // product and tandem info. Its null-forgiven members are not meant to be read.
        var orderItem = new TandemTicketOrderItem(default, null, SelectedProductID.Value, null!, null!, default, null!, 0, GetTandemInfo(), default, null);
        // Shows "??" when a discount ID is set but missing from the projection.
        return DropdownPickerComponent<ModificationEntry>.Use(
            DiscountID.Value != default
                ? Projection<ModificationProjection>.Instance[DiscountID.Value]?.Info.Title ?? "??"
                : SelectDiscount,
            Projection<ModificationProjection>.Instance.EnabledModifications.Where(m => m.Info is DiscountModificationInfo && m.Info.IsValid(ACL.Sys.Time.Today) && m.Info.Modifyable.IsModifiable(orderItem))
                .Prepend(new(
                    default,
                    new DiscountModificationInfo(null, None.ToLocalizableString(), null, null, null, default, default, null)
                    )),
            d => DOM.Text(d.Info.Title),
            d => DiscountID.Value = d.ModificationID
        );
    }

    private void SetChangedHandlers()
    {
        Level.ValueChanged += (_, _) => UpdateSelectedProductID();
        SelectedProductID.ValueChanged += (_, e) => PackageSelection.SetPackageGroup(Projection<PackageGroupProjection>.Instance.WebshopDefault(e.NewValue)?.PackageGroupID ?? default);
    }

    /// <summary>
    /// Keeps the selection if it is still valid for the new level. Otherwise it takes the first
    /// valid product, or the default ID when the list is empty.
    /// </summary>
    private void UpdateSelectedProductID()
    {
        var allProductIDs = GetProductIDs(ACL.Sys.Time.NowLocal).ToArray();
        if (!allProductIDs.Contains(SelectedProductID.Value))
            SelectedProductID.Value = allProductIDs.FirstOrDefault();
    }

    private BC.Billing.Order.OrderItem PrepareOrderItem(TandemTicketOrderItem oldOrderItem, ServiceVoucherOrderItemEntry? serviceVoucher)
    {
        var discountEntry = Projection<ModificationProjection>.Instance[DiscountID.Value];
        var alterationItems = discountEntry == null ? [] : new AlterationItem[] { discountEntry.GetAlterationItem() };

        var productID = oldOrderItem.ProductID;
        var title = oldOrderItem.Text;
        // Product and text are only replaced when the selection differs. A catalog entry without a
        // title keeps the old text.
        if (productID != SelectedProductID.Value)
        {
            productID = SelectedProductID.Value;
            title = Projection<ProductCatalogProjection>.Instance[productID]?.Product.ProductInfo?.Title ?? oldOrderItem.Text;
        }

        var tandemInfo = GetTandemInfo();
        var valueInfo = BC.Webshop.PriceHelperBC.GetValueInfo(
            productID,
            tandemInfo,
            alterationItems,
            OrderItemID,
            selectedVoucher: serviceVoucher);
        // Copies the old item as a record so fields not listed here, such as codes and expiry,
        // carry over.
        return oldOrderItem with
        {
            ProductID = productID,
            ValueInfo = valueInfo,
            TandemInfo = tandemInfo,
            Contact = GetContact(),
            Text = title
        };
    }

    private VNode RenderBookingContact()
    {
        // Walk-ins show only a warning heading, and non-tandem bookings render nothing.
        if (CreatingWalkIn)
            return DOM.H3(Tr.CreatingWalkIn, BasicStyles.DangerText);

        if (Booking!.OrderItem is not BaseTandemOrderItem orderItem)
            return null!;

        var bookingEntry = Projection<LocationProjection>.Instance[Booking.OrderItem.OrderItemID];
        var contactInfo = orderItem.Contact;
        // Falls back to the order's contact when the item has no contact or both its names are
        // blank.
        if (contactInfo == null || (string.IsNullOrWhiteSpace(contactInfo.FirstName) && string.IsNullOrWhiteSpace(contactInfo.LastName)))
            contactInfo = Booking.OrderInfo?.Contact;
        return DOM.Fragment(
                DOM.Row(Styles.MultiTextRow,
                    DOM.Text(contactInfo?.FirstName, IsSame(contactInfo?.FirstName, Waiver.WaiverEntry.FirstName) ? null : BasicStyles.DangerText),
                    DOM.Text(contactInfo?.LastName, IsSame(contactInfo?.LastName, Waiver.WaiverEntry.LastName) ? null : BasicStyles.DangerText),
                    DOM.Text(contactInfo?.Birthday.NUllIfDefault()?.ToShortDateString(),
                    
                  (contactInfo?.Birthday == Waiver.WaiverEntry.DateOfBirth) ? null : BasicStyles.DangerText)
                ),
          
                DOM.Text(contactInfo?.EMail, IsSame(contactInfo?.EMail, Waiver.WaiverEntry.EMail) ? null : BasicStyles.DangerText),
                DOM.Text(bookingEntry?.HasAppointment == true ? bookingEntry.Info.Appointment.ToShortDatePattern() : null)
            );
    }

    /// <summary>
    /// Trims both sides before comparing, so "  abc " equals "abc" and two nulls are equal. A null
    /// and an empty string differ, because null stays null after the conditional Trim.
    /// </summary>
    internal static bool IsSame(string? left, string? right)
        => left?.Trim() == right?.Trim();
}
