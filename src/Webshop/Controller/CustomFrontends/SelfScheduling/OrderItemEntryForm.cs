/*
 * Builds the self-scheduling rows for order items: a base form derives amounts, tandem forms load
 * the current appointment, location and product from projections into edit fields, and subclasses
 * render valid, invalid or plain value items. Valid tandem forms turn edits into results:
 * GetCommands yields payment or order-change commands, GetScheduledOrderItem yields the
 * appointment to book, and GetRedeemedTicket builds a new ticket. GetCommands and
 * GetScheduledOrderItem use the same voucher test, so a service voucher outside payment-only mode
 * is booked under the caller's order and item IDs, while other items are changed and rescheduled
 * in place. In TandemOrderItemForm, package changes reprice through Price, which feeds
 * PriceDifference and Amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.OrderItems;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;

using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

abstract class OrderItemEntryForm : ACL.MUI.Form.Form<OrderItemEntry>
{
    protected OrderItemEntryForm(OrderItemEntry entry)
        : base(entry)
    {
    }

    /// <summary>
    /// Items that do not carry a value (not IValueOrderItem) count as 0.
    /// </summary>
    public decimal OriginalAmount => (Entry.OrderItem as IValueOrderItem)?.ValueInfo.Amount.GrossAmount ?? 0m;

    /// <summary>
    /// Clamped at zero, so a negative difference larger than the original never yields a negative
    /// amount; for example 100 + (-120) gives 0.
    /// </summary>
    public decimal Amount => Math.Max(0m, OriginalAmount + PriceDifference);

    public bool IsSelected { get; protected set; }

    public abstract decimal PriceDifference { get; }

    public abstract VNode Render(SelfschedulingModule state);
}

abstract class BaseTandemOrderItemForm : OrderItemEntryForm
{
    public BaseTandemOrderItemForm(OrderItemEntry entry)
        : base(entry)
    {
        // The entry's order item must be a BaseTandemOrderItem, because the next line reads
        // Tandem.OrderItemID straight away.
        Tandem = Entry.OrderItem as BaseTandemOrderItem;
        var scheduledEntry = LocationProjection.Instance[Tandem.OrderItemID];
        // Without a scheduled entry, date and time start at MinValue, which the rest of the class
        // treats as "no appointment". DateOnly.MinValue also equals default, so the `!= default`
        // checks below test the same thing.
        Date = new DateEditField(() => scheduledEntry?.Info.Appointment.Date ?? DateOnly.MinValue);
        Time = new TimeEditField(() => scheduledEntry?.Info.Appointment.Time ?? TimeOnly.MinValue);
        LocationID = new EditField<AggregateID<Location>>(() => LocationProjection.Instance.GetMostRecentLocation(Tandem.OrderItemID));

        // Tandem vouchers are service vouchers; every other tandem type is handled as a ticket.
        // GetCommands and GetScheduledOrderItem branch on this value.
        VoucherType = Tandem is TandemVoucherOrderItem
            ? VoucherType.ServiceVoucher
            : VoucherType.Ticket;

        ProductID = new(() => Tandem.ProductID);
    }

    public BaseTandemOrderItem Tandem { get; }

    public DateEditField Date { get; }

    public TimeEditField Time { get; }

    public EditField<AggregateID<BC.Location.Location>> LocationID { get; }

    public VoucherType VoucherType { get; }

    public EditField<AggregateID<BC.Billing.ProductCatalog.Product>> ProductID { get; }

    protected BC.Billing.ProductCatalog.ProductEntry Product => ProductCatalogProjection.Instance[ProductID.Value];

    protected LocalizableString Title => GetTitle();

    /// <summary>
    /// Uses the configured product-name override for tickets or vouchers when it is not blank, and
    /// otherwise GetTitle. It then appends the camera package name, so "Tandem" with package
    /// "Video" gives "Tandem - Video".
    /// </summary>
    protected virtual LocalizableString GetDisplayTitle()
    {
        var frontendConfig = Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig;

        var title = Tandem switch
        {
            TandemTicketOrderItem => frontendConfig.Ticket.ProductNameOverride,
            TandemVoucherOrderItem => frontendConfig.Voucher.ProductNameOverride,
            _ => null,
        };
        if (string.IsNullOrWhiteSpace(title))
        {
            title = GetTitle();
        }

        var result = $"{title} - {Tandem?.TandemInfo.CameraPackage.PackageName}".Trim();
        return LocalizableString.T(result, result);
    }

    /// <summary>
    /// A newly chosen product shows its catalog title, falling back to the item text. An unchanged
    /// but set product keeps the item text, and only an empty product ID reaches the overridable
    /// fallback.
    /// </summary>
    protected LocalizableString GetTitle()
    {
        if (ProductID.HasChanged)
        {
            return Product?.Product.ProductInfo?.Title ?? Tandem.Text;
        }
        else if (ProductID.Value != default)
        {
            return Tandem.Text;
        }
        else
        {
            return GetTextFallback();
        }
    }

    /// <summary>
    /// To be overridden as certain subclasses want a different "Text" property (if the old one is missing or needs replacement)
    /// </summary>
    protected virtual LocalizableString GetTextFallback() => Tandem.Text;

    protected readonly Style MarkerStyle = ScheduleForm.GetMarkerStyle();
}

abstract partial class ValidTandemOrderItemForm : BaseTandemOrderItemForm
{
    private readonly SelfSchedulingType SelfSchedulingType;

    public ValidTandemOrderItemForm(OrderItemEntry entry, SelfSchedulingType selfSchedulingType)
        : base(entry)
    {
        // The starting price is the unmodified original amount when the value info tracks
        // modifiers, so edits are compared against the price before modifiers.
        Price = new EditField<PriceInfo>(() =>
        {
            return Tandem.ValueInfo is ModifyableValueInfo mvi
                ? mvi.OriginalAmount
                : Tandem.ValueInfo.Amount;
        });

        this.SelfSchedulingType = selfSchedulingType;
    }

    public EditField<PriceInfo> Price { get; }

    /// <summary>
    /// True once location, time or date has been edited; Unschedule also makes it true when an
    /// appointment existed.
    /// </summary>
    public bool NeedsScheduling => LocationID.HasChanged || Time.HasChanged || Date.HasChanged;

    /// <summary>
    /// Only a price increase counts. With an original of 150, a changed price of 180 gives 30,
    /// while 120 gives 0.
    /// </summary>
    public override decimal PriceDifference
        => Math.Max(Price.HasChanged ? (Price.Value?.GrossAmount ?? 0m) - GetOriginalAmount() : 0m, 0m);

    /// <summary>
    /// For voucher redemption the modifiers are dropped by rebuilding a plain ValueInfo from the
    /// original amount. The price is then recomputed by PriceHelper on a copy of the tandem, so the
    /// item itself is not replaced.
    /// </summary>
    private decimal GetOriginalAmount()
    {
        IValueInfo newValueInfo = Tandem.ValueInfo;
        if (this.SelfSchedulingType == SelfSchedulingType.VoucherRedemption
            && newValueInfo is ModifyableValueInfo mvi)
            newValueInfo = new ValueInfo(mvi.OriginalAmount, mvi.IsManuallyPriced);

        var originalValueInfo = PriceHelper.GetValueInfo(Tandem with { ValueInfo = newValueInfo });

        return originalValueInfo is ModifyableValueInfo mv
            ? mv.OriginalAmount.GrossAmount
            : originalValueInfo.Amount.GrossAmount;
    }

    protected abstract TandemInfo GetTandemInfo();

    public void Deselect() => IsSelected = false;

    /// <summary>
    /// Scheduling is always needed; rescheduling, changes and cancellations apply only when the
    /// item already has a date. Unlisted permits are never needed.
    /// </summary>
    public bool IsNeeded(SchedulePermitType permit)
    {
        return permit switch
        {
            SchedulePermitType.RescheduleAndLocationChange or SchedulePermitType.Change => Date.Value != default,
            SchedulePermitType.Schedule => true,
            SchedulePermitType.Cancellation or SchedulePermitType.Cancel => Date.Value != default,
            _ => false
        };
    }

    public bool ShowButton(SchedulePermitType permit)
    {
        // Cancellation, gift voucher generation and scheduling without credit are always offered.
        // Every other permit depends on its configured deadline and the current appointment.
        switch (permit)
        {
            case SchedulePermitType.Cancellation:
            case SchedulePermitType.GiftVoucherGeneration:
            case SchedulePermitType.SchedulingWithoutCredit:
                return true;
            default:
                // A permit with no config entry gets a zero deadline, which leaves only the
                // "appointment not yet past" check.
                var deadline = Projection<ConfigProjection>.Instance.SelfSchedulingConfig.Permits.FirstOrDefault(f => f.Type == permit)?.Deadline ?? TimeSpan.Zero;
                var appointment = LocationProjection.Instance[Tandem.OrderItemID]?.Info.Appointment ?? default;
                var now = ACL.Sys.Time.NowLocal;
                // Without an appointment the button is shown. Otherwise the appointment minus the
                // deadline must still be ahead; an appointment tomorrow at 14:00 with a 24 h
                // deadline is hidden from 14:00 today.
                return appointment == default || (appointment >= now && appointment.Add(-deadline) >= now);
        }
    }

    public override VNode Render(SelfschedulingModule state)
    {
        var locations = LocationProjection.Instance[ScheduleType.Webshop];
        var scheduledEntry = LocationProjection.Instance[Tandem.OrderItemID];

        var date = Date.Value != DateOnly.MinValue ? Date.Value.ToShortDateString() : BC.Webshop.Translation.NoAppointment;
        var time = Time.Value != TimeOnly.MinValue ? Time.Value.ToShortTimeString() : null;

        var isVoucher = Tandem is TandemVoucherOrderItem;
        var contactName = (Tandem.Contact?.FirstName + " " + Tandem.Contact?.LastName).Trim();
        // With a schedule form open, or only one item in the module, there is nothing to choose,
        // so a placeholder replaces the checkbox.
        var isSingelEntry = state.CurrentScheduleForm != null || state.OrderItems.Count == 1;

        return Row(
            CartStyles.SelfSchedulingOrderItem,
            isSingelEntry ? Col(CartStyles.SelectionPlaceholder) : Col(CheckBox("", () => IsSelected, m => IsSelected = m)),
            Col(
                Row(BasicStyles.FlexWrap,
                    H4(GetDisplayTitle(), CartStyles.SelfSchedulingOrderTitle & MarkerStyle),
                    isVoucher && !state.IsRedeemVoucher ? null : Text($"{date} {time}", CartStyles.SelfSchedulingOrderDateTime & MarkerStyle)
                ),
                string.IsNullOrWhiteSpace(contactName) ? null : Text(contactName, CartStyles.SelfSchedulingOrderLocation & MarkerStyle),
                locations.Count() <= 1 || isVoucher && !state.IsRedeemVoucher
                || Date.Value == default && scheduledEntry?.HasAppointment != true
                    ? null
                    : Text($"{BC.Webshop.Translation.CurrentLocation}: {LocationProjection.Instance[LocationID.Value]?.Info.Title}", CartStyles.SelfSchedulingOrderLocation & MarkerStyle),
                AdditionalContent()
            )
        );
    }

    protected virtual VNode? AdditionalContent() => null;

    /// <summary>
    /// Restores the MinValue sentinels, which Render shows as "no appointment" and which make
    /// IsNeeded return false for reschedule and cancel permits.
    /// </summary>
    public void Unschedule()
    {
        Date.Value = DateOnly.MinValue;
        Time.Value = TimeOnly.MinValue;
    }

    /// <summary>
    /// Builds a brand-new ticket with a fresh ID, valued only at the price difference and using the
    /// original VAT percent. With an original of 150 and a price of 180, the ticket is worth 30
    /// gross. The form is returned with it so the caller can link the two.
    /// </summary>
    public (TandemTicketOrderItem OrderItem, ValidTandemOrderItemForm Form) GetRedeemedTicket(ContactInfo contactInfo)
    {
        var orderItemID = AggregateID<OrderItem>.Create();

        var basePrice = Tandem.ValueInfo.Amount;

        var newPrice = Price.HasChanged ? Price.Value?.GrossAmount ?? 0m : 0m;
        var difference = Price.HasChanged ? newPrice - GetOriginalAmount() : 0m;

        var info = PriceInfo.FromGross(difference, basePrice.VatPercent);

        IValueInfo newValueInfo = new ValueInfo(info, false);

        return
        (
            new TandemTicketOrderItem(
                orderItemID,
                Title,
                Tandem.ProductID,
                newValueInfo,
                CodeInfo.Default,
                BC.Webshop.Helpers.ExpirationDateHelper.GetNewExpiry(VoucherType.Ticket, Tandem.ProductID, Tandem.GetExpiry()),
                contactInfo,
                0,
                GetTandemInfo(),
                Tandem.MultipleJumpProductID,
                Tandem.RestrictionInfo
            ),
            this
        );
    }

    /// <summary>
    /// This is an iterator, so nothing runs, including the HasChanged check, until the caller
    /// enumerates it. Unchanged forms yield no commands.
    /// </summary>
    public IEnumerable<ICommand> GetCommands(ContactInfo contactInfo, AggregateID<Order> orderID, AggregateID<OrderItem> orderItemID)
    {
        if (!HasChanged)
            yield break;

        // Service vouchers outside payment-only mode are paid with the voucher's code against the
        // given order and item. The new item also takes over the voucher item's allowed locations;
        // every other case becomes a change request on the entry's own order.
        var voucher = VoucherType == VoucherType.ServiceVoucher && SelfSchedulingType != SelfSchedulingType.PaymentOnly;
        if (voucher)
        {
            var code = Entry.OrderItem.GetCode();
            var paymentInfo = new BC.Billing.Payment.ServiceVoucherPaymentInfo(orderID, ACL.Sys.Time.Today, code, orderItemID);

            yield return new BC.Billing.Payment.Command.RegisterPayment(AggregateID<BC.Billing.Payment.Payment>.Create(), paymentInfo);
            yield return new BC.Location.Command.SetAllowedLocations(orderItemID, LocationProjection.Instance.GetAllowedLocations(Entry.OrderItem.OrderItemID).ToArray());
        }
        else
        {
            yield return new BC.Billing.Order.Command.RequestOrderItemChange(Entry.OrderID, GetNewOrderItem(contactInfo));
        }
    }

    /// <summary>
    /// Mirrors GetCommands: a voucher is always booked under the given IDs, while other items are
    /// booked under their own IDs, and only when date, time or location changed.
    /// </summary>
    public ScheduledOrderItem? GetScheduledOrderItem(AggregateID<Order> orderID, AggregateID<OrderItem> orderItemID)
    {
        if (!HasChanged)
            return null;

        var voucher = VoucherType == VoucherType.ServiceVoucher && SelfSchedulingType != SelfSchedulingType.PaymentOnly;
        return voucher
            ? new ScheduledOrderItem(
                orderItemID,
                orderID,
                new LocalDateTime(Date.Value, Time.Value),
                SchedulingType.CurrentlyActive,
                LocationID.Value
                )
            : NeedsScheduling
                ? new ScheduledOrderItem(
                Tandem.OrderItemID,
                Entry.OrderID,
                new LocalDateTime(Date.Value, Time.Value),
                SchedulingType.CurrentlyActive,
                LocationID.Value
                )
            : null;
    }

    /// <summary>
    /// Price.Value must be set here, because it is dereferenced without a check.
    /// </summary>
    public virtual BaseTandemOrderItem GetNewOrderItem(ContactInfo contact)
    {
        var jumpProduct = Product?.Product as JumpProductInfo;
        var price = Price.Value!;

        var mvi = Tandem.ValueInfo as ModifyableValueInfo;
        // Modifiers are kept, with the new price as base, except during voucher redemption, where
        // a plain value replaces them.
        var keepOldValueInfoData = mvi != null && this.SelfSchedulingType != SelfSchedulingType.VoucherRedemption;
        var newValueInfo = keepOldValueInfoData
                        ? new ModifyableValueInfo(price, mvi!.Modifiers, false)
                        : (IValueInfo)new ValueInfo(price, false);

        // A voucher only takes the new value and tandem info. A ticket also takes the title,
        // product, due date, contact, restrictions and the self-scheduling point of sale. Any
        // other tandem type throws.
        return Tandem switch
        {
            TandemVoucherOrderItem v => v with
            {
                ValueInfo = newValueInfo,
                TandemInfo = GetTandemInfo()
            },
            TandemTicketOrderItem t => t with
            {
                Text = Title,
                ProductID = ProductID.Value,
                PaymentDueDate = MainApp.Webshop.Controller.Backend.Orchestrator.OrderItemForm.GetDueDate(Date.Value, Entry.OrderItem.PaymentDueDate),
                PointOfSaleForLastChange = PointOfSale.WebshopSelfScheduling,
                Contact = GetContact(contact),
                ValueInfo = newValueInfo,
                RestrictionInfo = jumpProduct?.Restrictions.ToInfo(),
                TandemInfo = GetTandemInfo()
            },
            _ => throw new NotImplementedException($"Type {Tandem.GetType()} is not handled")
        };
    }

    /// <summary>
    /// Uses whichever contact exists. When both exist, the stored contact keeps its other fields
    /// and takes the incoming email, names and first phone number.
    /// </summary>
    protected BC.Billing.Order.ContactInfo GetContact(BC.Billing.Order.ContactInfo incomingContact)
    {
        if (Tandem.Contact == null)
        {
            return incomingContact;
        }
        else if (incomingContact == null)
        {
            return Tandem.Contact;
        }
        else
        {
            return Tandem.Contact with
            {
                EMail = incomingContact.EMail,
                FirstName = incomingContact.FirstName,
                LastName = incomingContact.LastName,
                Phone1 = incomingContact.Phone1
            };
        }
    }
}

class InvalidOrderItemForm : BaseTandemOrderItemForm
{
    public InvalidOrderItemForm(OrderItemEntry entry)
        : base(entry)
    {
    }

    /// <summary>
    /// No price difference is possible, so Amount always equals the original amount.
    /// </summary>
    public override decimal PriceDifference => 0m;

    public override VNode Render(SelfschedulingModule state)
    {
        var locations = LocationProjection.Instance[ScheduleType.Webshop];
        var scheduledEntry = LocationProjection.Instance[Tandem.OrderItemID];

        var date = Date.Value != DateOnly.MinValue ? Date.Value.ToShortDateString() : BC.Webshop.Translation.NoAppointment;
        var time = Time.Value != TimeOnly.MinValue ? Time.Value.ToShortTimeString() : null;

        // A date before today means the jump is over. That message takes priority over the
        // voucher- or ticket-expired text.
        var jumpTookPlaceAlready = Date.Value != default && Date.Value < ACL.Sys.Time.Today;

        var isVoucher = Tandem is TandemVoucherOrderItem;

        var errorText = jumpTookPlaceAlready ? BC.Webshop.Translation.JumpTookPlaceAlready
            : isVoucher ? BC.Webshop.Translation.VoucherExpired
            : BC.Webshop.Translation.TicketExpired;

        return Row(
            CartStyles.InvalidOrderItem,
            Col(CartStyles.SelectionPlaceholder),
            WrappingRow(BasicStyles.FlexWrap,
                Text(GetDisplayTitle(), CartStyles.SelfSchedulingOrderTitle & MarkerStyle),
                locations.Count() <= 1 || isVoucher
                    ? null
                    : Text(LocationProjection.Instance[LocationID.Value]?.Info.Title, CartStyles.SelfSchedulingOrderLocation & MarkerStyle),
                Text(errorText, CartStyles.InvalidOrderItemText)
            )
        );
    }
}

class TandemOrderItemForm : ValidTandemOrderItemForm
{
    /// <summary>
    /// Captured once in the constructor, so repeated package changes always start from the item's
    /// original camera package.
    /// </summary>
    private readonly TandemInfo OriginalTandemInfo;
    private readonly PackageSelection PackageSelection;

    public TandemOrderItemForm(OrderItemEntry entry, SelfSchedulingType selfSchedulingType)
        : base(entry, selfSchedulingType)
    {
        OriginalTandemInfo = Tandem.TandemInfo;

        PackageSelection = new PackageSelection(OriginalTandemInfo.CameraPackage);
        // Each package selection change recomputes Price from the product and the new tandem info,
        // which then feeds PriceDifference and Amount.
        PackageSelection.Changed += (_, _) => OptionChanged();
    }

    private void OptionChanged() => Price.Value = PriceHelper.GetValueInfo(ProductID.Value, GetTandemInfo(), [], Tandem.OrderItemID).Amount;

    /// <summary>
    /// Combines the selected package, the current altitude and the tandem level of the currently
    /// selected product; the last component stays default.
    /// </summary>
    protected override TandemInfo GetTandemInfo()
        => new(PackageSelection.GetNewInfo(OriginalTandemInfo.CameraPackage), Tandem.TandemInfo.Altitude, Product.GetTandemLevel(), default);

    protected override VNode? AdditionalContent()
        => ACL.UI.Manager.Application<Application>.Instance.Customer == Customers.AlvaTro ? null : PackageSelection.RenderUpsellOnlyRow().WithStyle(Styles.PL2);
}

class ValueItemForm : OrderItemEntryForm
{
    public ValueItemForm(OrderItemEntry entry)
        : base(entry)
    {
    }

    /// <summary>
    /// Value items have no editable price, so Amount equals the original amount.
    /// </summary>
    public override decimal PriceDifference { get; } = 0m;

    protected LocalizableString Title => Entry.OrderItem?.Text ?? LocalizableString.T("");

    protected readonly Style MarkerStyle = ScheduleForm.GetMarkerStyle();

    public override VNode Render(SelfschedulingModule state)
    {
        return Row(
            CartStyles.SelfSchedulingOrderItem,
            Col(CartStyles.SelectionPlaceholder),
            Col(
                Row(BasicStyles.FlexWrap & BasicStyles.AlignItemsBaseline,
                    Text(Title, CartStyles.Text & MarkerStyle),
                    HasChanged && state.CurrentScheduleForm == null && !state.IsRedeemVoucher ? Button(BC.Webshop.Translation.CancelChange, ButtonType.Orange, Reset).WithCustomStyle("margin-left: auto;") : null)
            )
        );
    }
}
