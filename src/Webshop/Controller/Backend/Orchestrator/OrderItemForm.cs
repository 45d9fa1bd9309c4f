/*
 * An abstract backend form for one order item inside the order orchestrator. It wraps an
 * OrderItemEntry and its parent OrderForm, and it tracks selection, shadow deletion and a transfer
 * target. It also renders the item as a card. Subclasses supply the edited item through
 * GetNewOrderItemWithoutMetadata and the card data through GetCurrentRenderObject. GetNewOrderItem
 * then stamps the ext key, due date, point of sale and referral onto that item. For existing
 * orders, GetAddRemoveChangeCommand and GetTransferCommand turn the form state into aggregate
 * commands. The card's PDF button builds a PDF from the template that matches the item type.
 * Values from ConfigProjection decide which card rows show, the PDF background default and the
 * due-date rules.
 */
using BC.Billing.HolidayCalendar;
using BC.Location;
using System.Linq;
using BC.Manifest.Ticket;
using ACL.MQ;
using ACL.NUI;
using ACL.Sys;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Message.Attachment.PdfTemplate;
using BC.Webshop.Config;
using BC.Message;
using BC.Billing.Payment;
using System.Runtime.InteropServices;
using BC.Billing.ProductCatalog;
using BC.Message.Template;
using BC.OrderItems;
using BC.TransferSystem;
using BC.Webshop;
using BC.Webshop.TandemCheckoutButton;
using MainApp.Webshop.CustomEmailAndPDF;
using BC.Webshop.Shop;
using BC.Manifest;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Controller;
using ACL.MUI.Form;
using ACL.Net;
using ACL.UI;
using ACL.UI.Manager;
using ACL.UI.React;
using static ACL.MUI.DOM;
using ACL.Units;
using NetTopologySuite.Geometries;
using NPOI.OpenXmlFormats.Dml;
using NPOI.OpenXmlFormats.Dml.Diagram;
using static ACL.MUI.DOM;
using static ACL.Sys.InternationalString;
using static ACL.Units.UnitTools;
using static BC.Webshop.Translation;
using Time = ACL.Sys.Time;
using BC;
using MainApp.Webshop;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;
public abstract class OrderItemForm : Form<OrderItem>
{
	/// <summary>
	/// Controls whether RenderEdit output is appended to the card. The constructor sets it for new
	/// items, and EditToggle flips it.
	/// </summary>
	protected bool ShowEdit = false;

	protected OrderForm OrderForm;

	/// <summary>
	/// Backing field for IsSelected. A null value makes Render show a placeholder instead of the
	/// selection checkbox.
	/// </summary>
	private bool? _IsSelected = false;

    public bool IsNewOrder => OrderForm.IsNewOrder;

    protected virtual bool NotSelectable => false;

    public bool? IsSelected { 
        get => _IsSelected; 
        // Any value assigned while the item is removed or not selectable becomes null. For
        // example, setting true on a canceled item stores null, so that card loses its checkbox.
        set => _IsSelected = IsRemoved || NotSelectable ? default : value;
    }

    /// <summary>
    /// Read once from the entry's ReferralSource. A default value means there is no referral, and
    /// GetNewOrderItem then writes a null ReferralSource.
    /// </summary>
    private readonly AggregateID<OrderItem> ReferringOrderItemID;

    /// <summary>
    /// New items get a freshly created ID that stays fixed for the form's lifetime. Commands and
    /// the PDF lookup in SaveAsPDF therefore all refer to the same item.
    /// </summary>
    protected AggregateID<OrderItem> OrderItemID { get; }

    public bool IsNewItem { get; protected set; }

    protected bool ShowProductFlyout = false;

    public BoolEditField IsDeleted { get; }

    /// <summary>
    /// Entries missing from OrderProjection count as not canceled.
    /// </summary>
    private bool IsCanceled =>
        Projection<OrderProjection>.Instance[Entry.OrderItemID]?.IsCanceled ?? false;

    public bool IsRemoved => IsDeleted.Value || IsCanceled;

    private bool PDFWithBackground;

    protected OrderItemEntry OrderItemEntry { get; }

    /// <summary>
    /// True if the stored entry was already transferred, or if a target system has been picked in
    /// TransferTo.
    /// </summary>
    public bool IsTransferred => OrderItemEntry.IsTransferred || TransferTo.Value != default;

    public AggregateID<TransferSystem> TransferredTo => OrderItemEntry.TransferredTo;

    public EditField<AggregateID<TransferSystem>> TransferTo { get; } = new(() => default);

    /// <summary>
    /// Order matters here. IsNewItem must be known before OrderItemID is chosen. IsDeleted must
    /// exist before IsSelected is assigned, because the IsSelected setter reads IsRemoved, which
    /// reads IsDeleted.Value.
    /// </summary>
    public OrderItemForm(OrderItemEntry entry, OrderForm orderForm) : base(entry.OrderItem)
    {
        OrderForm = orderForm;

        IsNewItem = entry.OrderItem.OrderItemID == default;

        ReferringOrderItemID = GetReferringOrderItemID(entry);

        OrderItemID = IsNewItem ? AggregateID<OrderItem>.Create() : entry.OrderItem.OrderItemID;

        IsDeleted = new(() => false);

        OrderItemEntry = entry;

        // The initial state of the "PDF with background" checkbox comes from the PDF property
        // config. It falls back to false when that property is not a PdfProperty.
        var pdfInfo = Projection<ConfigProjection>.Instance.UiConfig.OrderItemPropertyInfo.OrderItemProperties[PropertyType.PDF] as PdfProperty;
        PDFWithBackground = pdfInfo?.CheckBoxInitialState ?? false;

        // New items open in edit mode unless the config hides editing initially.
        // SimpleCustomItemForm always opens in edit mode.
        if(IsNewItem && (!Projection<ConfigProjection>.Instance.UiConfig.HideOrderItemEditInitially || this is SimpleCustomItemForm))
            ShowEdit = true;

        IsSelected = false;
    }

    #region Abstract Stuff

    /// <summary>
    /// Returns the item built from the subclass's edit fields. Returning null makes GetNewOrderItem
    /// fall back to the unchanged Entry.
    /// </summary>
    protected abstract OrderItem GetNewOrderItemWithoutMetadata();

    protected abstract LocalizableString AlternateTitleString();

    protected abstract VNode RenderEdit();

    /// <summary>
    /// Supplies the per-card values that Render deconstructs into rows.
    /// </summary>
    protected abstract OrderItemCardRenderObject GetCurrentRenderObject();

    #endregion

    private AggregateID<OrderItem> GetReferringOrderItemID(OrderItemEntry entry)
    {
        // Only OwnOrderReferral is handled. Any other non-null referral type throws, so a form
        // cannot be built for such an item.
        return entry.OrderItem.ReferralSource switch
        {
            OwnOrderReferral orderItemReferral => orderItemReferral.OrderItemID,
            null => default,
            _ => throw new NotImplementedException($"referral source type {entry.OrderItem.ReferralSource.GetType().FullName} is not yet implemented"),
        };
    }

    public OrderItem GetNewOrderItem()
    {
        // Without a subclass item, Entry is returned as is, and no due date, point of sale or
        // referral is recomputed.
        if(GetNewOrderItemWithoutMetadata() is not { } orderItem)
            return Entry;

        (var dueDate, var pointOfSale) = GetDueDateAndPointOfSale();

        // The ExtKey is always carried over from the stored entry rather than taken from the
        // subclass item.
        return orderItem with
            {
                ExtKey       = Entry.ExtKey,
                PaymentDueDate = dueDate,
                PointOfSaleForLastChange = pointOfSale,
                ReferralSource = ReferringOrderItemID == default ? null : new OwnOrderReferral(ReferringOrderItemID),
            };
    }

    protected VNode RenderShowEditIcon()
    {
        var iconType = ShowEdit ? IconButtonType.Close : IconButtonType.Edit;
        // Calls RenderEdit only to check whether the subclass has an edit section. If it has none,
        // no toggle icon is shown.
        return RenderEdit() is null ? null : IconButton(iconType, EditToggle, OrderStyles.IconColor & Styles.FitContent & Styles.FloatRight);
    }

    /// <summary>
    /// Computes the payment due date. As an example, take NumberOfDays 14, so the invoice date is
    /// today plus 14 days. An appointment at today plus 10 days gives today plus 10. If the setting
    /// allows the due date to fall after the appointment, the result is today plus 14 instead. An
    /// appointment at today plus 30 is clamped to today plus 14. A missing config returns default.
    /// </summary>
    public static DateOnly GetDueDate(DateOnly appointmentDate, DateOnly existingDueDate, bool useBusinessOverride = false)
    {
        var generalConfig = Projection<ConfigProjection>.Instance.GeneralConfig;
        var bisOverride = generalConfig.BusinessInvoiceSetting.PaymentDueDateOverride;
        // The business override is used only when requested. If it is null, the general setting
        // applies.
        var config = useBusinessOverride ? bisOverride ?? generalConfig.PaymentDueDate : generalConfig.PaymentDueDate;

        if(config is not { } setting)
            return default;

        var today = Time.Today;
        var invoiceDueDate = today.AddDays(setting.NumberOfDays);

        // An unset existing due date is replaced by the invoice date, so the early return below
        // never yields default while a setting exists.
        if(existingDueDate == default)
        {
            existingDueDate = invoiceDueDate;
        }

        // Missing or past appointments keep the existing, or freshly derived, due date.
        if(appointmentDate == default || appointmentDate < Time.Today)
            return existingDueDate;

        var clampedAppointmentDate = appointmentDate >= invoiceDueDate ? invoiceDueDate : appointmentDate;

        return setting.CanBeAfterAppointment ? invoiceDueDate : clampedAppointmentDate;
    }

    /// <summary>
    /// Due date and point of sale are recomputed only for new items, changed value info or changed
    /// tandem options. Editing other fields therefore leaves the stored values untouched.
    /// </summary>
    private (DateOnly DueDate, PointOfSale PointOfSale) GetDueDateAndPointOfSale()
    {
        var pointOfSale = Entry.PointOfSaleForLastChange;
        var dueDate = Entry.PaymentDueDate;
        if(IsNewItem || (this is ValueOrderItemForm { ValueInfoForm.HasChanged:true })
                     || (this is TandemItemFormBase { OptionsChanged:true }))
        {
            pointOfSale = PointOfSale.Backend;
            // Forms that are not schedulable pass a default date. GetDueDate then returns the
            // stored due date, or today plus the configured days if none is stored.
            dueDate = GetDueDate((this as SchedulableOrderItemForm)?.Date.Value ?? default, Entry.PaymentDueDate);
        }

        return (dueDate, pointOfSale);
    }

    /// <summary>
    /// forceShow bypasses the overview display config. A missing config falls back to
    /// OrderItemPropertyInfo.Default.
    /// </summary>
    protected static VNode RenderValue(VNode node, PropertyType propertyType, bool forceShow = false)
    {
        if(forceShow) return node;
        var propertyInfo = Projection<ConfigProjection>.Instance.UiConfig.OrderItemPropertyInfo ?? OrderItemPropertyInfo.Default;
        return propertyInfo.ShowValue(propertyType, DisplayOption.Overview) ? node : null;
    }

    /// <summary>
    /// The base form sees the same fully stamped item that the commands send.
    /// </summary>
    protected override OrderItem GetCurrentEntry() => GetNewOrderItem();

	/// <summary>
	/// Returns null for new orders. Otherwise the result depends on the item's state. A new item
	/// that is kept gets AddOrderItem. An existing item that is deleted gets
	/// RequestOrderItemCancellation. A new item that is deleted produces nothing. An existing item
	/// that changed gets RequestOrderItemChange. Anything else returns null.
	/// </summary>
	public virtual IAggregateCommand GetAddRemoveChangeCommand(AggregateID<Order> orderID)
	{
		if(IsNewOrder)
			return null;

		return IsNewItem && !IsDeleted.Value ? new AddOrderItem(orderID, GetNewOrderItem(), 10, Projection<VoucherCodeProvider>.Instance) :
			!IsNewItem && IsDeleted.Value ? new RequestOrderItemCancellation(orderID, OrderItemID) :
			IsNewItem && IsDeleted.Value ? null : 
			HasChanged ? new RequestOrderItemChange(orderID, GetNewOrderItem()) : null;
	}

    /// <summary>
    /// Only flags the item. The cancellation, or the skipped add, is produced later by
    /// GetAddRemoveChangeCommand.
    /// </summary>
    public void ShadowDelete()
    {
        IsDeleted.Value = true;
    }

    /// <summary>
    /// Returns null whenever IsTransferable rejects the item. Otherwise it targets the system
    /// chosen in TransferTo.
    /// </summary>
    public virtual IAggregateCommand GetTransferCommand(AggregateID<Order> orderID)
    {
        if(!IsTransferable()) return null;

        return new TransferOrderItemToOtherSystem(orderID, OrderItemID, TransferTo.Value);
    }

    /// <summary>
    /// Only existing, non-deleted, untransferred tandem or simple items qualify. A tandem ticket
    /// entry whose ticket cannot be used blocks the transfer, while items without a ticket entry
    /// pass.
    /// </summary>
    public bool IsTransferable()
    {
        if(IsNewOrder || IsNewItem || IsDeleted.Value) return false;
        if(IsTransferred) return false;
        if(Entry is not (BaseTandemOrderItem or BaseSimpleOrderItem)) return false;
        var tandemTicketInfo = Projection<TandemTicketProjection>.Instance[Entry.OrderItemID];
        if(tandemTicketInfo != null && !tandemTicketInfo.Ticket.CanBeUsed) return false;
        return true;
    }

    public VNode Render()
    {
        var (Contact, ProductID, Color, PaymentString, DiscountString, LocationText, Code,
                Amount, DepositAmountNeeded, Altitude, CurrentDateTime, Appointment,
                AppointmentRescheduled, Expiry, Redemption, RenderAdditionalContent, Comment, OverrideTitle, RenderAdditionalFooter) = GetCurrentRenderObject();

        // Marks the card as not interactable when the appointment falls on a different day than
        // the render object's current date.
        var highlightStyle = Appointment != default && CurrentDateTime.Date != Appointment.Date ? MarkerStyles.NotInteractable : null;

        var appointmentDate = Appointment == default ? null : $"{Appointment:ddd}, {Appointment:g}";
        // Shows the plane icon once the appointment time has been reached or passed.
        var icon = Appointment == default || Appointment > Time.NowLocal ? null : "fas fa-plane";
        var submissionDate = System.DateOnly.FromDateTime(OrderItemEntry.Submitted.DateTime);
        var purchaseDate = System.DateOnly.FromDateTime(OrderItemEntry.Submitted.DateTime);
        // Shipping items and entries with a default submission date show no purchase date.
        var purchaseDateLabel = purchaseDate == default || this is ShippingItemForm ? null : purchaseDate.ToShortDateString();
        var reservationPayload = Projection<ProductCatalogProjection>.Instance[ProductID]?.Product.ProductInfo?.Title;
        // A service voucher counts as redeemed once it has a resulting ticket. Redeemed vouchers
        // lose their checkbox and get the muted color.
        var item = Projection<OrderProjection>.Instance[OrderItemID] as ServiceVoucherOrderItemEntry;
        var redeemed = item != null && item.ResultingTicket != default;
        var today = Time.Today;
        // Expiry is judged against the scheduled date when there is one. For example, a voucher
        // expiring on day 10 that is booked for day 12 shows as expired even on day 5.
        if(this is SchedulableOrderItemForm s && s.Date.Value != default)
            today = s.Date.Value;
        var isExpired = Expiry <= today && Expiry != default;
        var expiryString = Expiry == default ? null : $"{Translation.Expiry}: {Expiry.ToShortDateString()}";
        var fullyUsedItem = this is MoneyVoucherForm { IsFullyUsed: true } && !IsNewItem;
        // Any removed, used, expired or transferred state switches the card to the muted color. A
        // needed deposit is passed separately.
        var colorString = Orchestrator.GetColorString(Color, IsCanceled || redeemed || isExpired || fullyUsedItem || IsDeleted.Value || IsTransferred, DepositAmountNeeded != null);

        // Selection is hidden behind a placeholder for null selection, redeemed vouchers and fully
        // used money vouchers.
        return Row(
            IsSelected is null || redeemed || fullyUsedItem
            ? Col(OrderStyles.Selector&OrderStyles.Voucher, Div(OrderStyles.CheckboxPlaceholder))
            : Col(OrderStyles.Selector,
                CheckBox("", () => IsSelected.GetValueOrDefault(), state => IsSelected = state)),
            Div(OrderStyles.OrderItemCardColor & highlightStyle & OrderStyles.OrderItemCardSingleColumn & ACL.NUI.Styles.ShadowLg,
                Col(
                    Row(RenderValue(Contact?.RenderOrderItemOverview(), PropertyType.Contact), (!IsCanceled && (this is not ShippingItemForm || IsNewItem)) ? RenderShowEditIcon() : null),
                    RenderAdditionalContent,
                    Row(RenderValue(Text(OverrideTitle ?? GetTitle(), OrderStyles.OrderItemCardText & ACL.NUI.Styles.MaxWSm), PropertyType.Payment), RenderValue(Text(Amount, Styles.FloatRight), PropertyType.Amount)),
                    DepositAmountNeeded == null ? null : Row(Text(T("Deposit amount needed", "Benötigter Depositbetrag"), OrderStyles.OrderItemCardText & ACL.NUI.Styles.MaxWSm), Text(DepositAmountNeeded, Styles.FloatRight)),
                    RenderValue(Text(Altitude?.ToString(), OrderStyles.OrderItemCardText), PropertyType.Altitude),
                    RenderValue(LocationText, PropertyType.Location),
                    RenderValue(Text(Code, OrderStyles.OrderItemCardText), PropertyType.Code),
                    RenderValue(Text(PaymentString, OrderStyles.OrderItemCardText), PropertyType.PaymentMethods),
                    RenderValue(Text(DiscountString, OrderStyles.OrderItemCardText), PropertyType.DiscountVoucher),
                    Row(BasicStyles.AlignItemsBaseline, RenderValue(Text(appointmentDate is null ? null : $"{ReservationDate}: {appointmentDate}", OrderStyles.OrderItemCardText & (AppointmentRescheduled ? OrderStyles.OrderItemCardTextChanged : null)), PropertyType.Appointment), icon == null ? null : Icon(icon)),
                    RenderValue(purchaseDateLabel is null ? null : Text($"{Translation.PurchaseDate}: {purchaseDateLabel}", OrderStyles.OrderItemCardText), PropertyType.Purchase),
                    RenderValue(isExpired ? H4(expiryString, OrderStyles.OrderItemCardText&Styles.RedText) : Text(expiryString, OrderStyles.OrderItemCardText), PropertyType.Expiry, isExpired),
                    RenderValue(Redemption == default ? null
                        : Text($"{Translation.RedemptionDate}: {Redemption.ToShortDateString()}", OrderStyles.OrderItemCardText), PropertyType.Redemption),
                    RenderValue(Text(Comment ?? OrderItemEntry.OrderItem.Remarks, OrderStyles.OrderItemCardText), PropertyType.Comment)
				),
				RenderRestrictions(),
				SaveAsPDFRow(OrderStyles.OrderItemCardRow),
				RenderSellInNewOrderButtons(),
                RenderAdditionalFooter,
				ShowEdit ? RenderEdit() : null
            ).WithCustomStyle(colorString)
        );
    }

    /// <summary>
    /// One primary button appears for each checkout button config that matches this entry and is
    /// enabled for the order form. Clicking it sells that config's products in a new order, based
    /// on this item.
    /// </summary>
    private VNode RenderSellInNewOrderButtons()
    {
        var entries = TandemCheckoutButtonController.GetMatchingButtons(Entry, e => e.Info.OrderFormDisplay.IsEnabled);

        return Row(ACL.NUI.Styles.GapX2, entries.Select(b => Button(b.Info.DisplayName, ButtonType.Primary, () =>
            Session.Instance.BackendController.SellInNewOrder(OrderItemEntry, b.Info.ProductsToSell)
        )));
    }

    /// <summary>
    /// Voucher items pass the guard even without restrictions. Other items without restrictions
    /// render nothing.
    /// </summary>
    public VNode RenderRestrictions()
    {
        var restrictable = Entry as IRestrictable;
        if ((restrictable?.RestrictionInfo is null || !restrictable.RestrictionInfo.Restrictions.Any()) && Entry is not IVoucherOrderItem)
            return null;

        return Fragment(restrictable?.RestrictionInfo?.Restrictions.Select(restriction =>
        {
            // Schedulable forms check validity against their scheduled date and time, using their
            // location's holiday calendar. Other forms check against now, with no calendar.
            var date = Time.NowLocal;
            HolidayCalendarEntry calendar = null;
            if (this is SchedulableOrderItemForm s)
            {
                date = s.DateAndTime;
                var locationEntry = Projection<LocationProjection>.Instance[s.LocationID.Value];
                calendar = Projection<HolidayCalendarProjection>.Instance[locationEntry?.Info.HolidayCalendarID ?? default];
            }

            return ACL.UI.React.DOM.Text(restriction.GetDisplayText(),
                OrderStyles.OrderItemCardText & (restriction.IsValid(date, calendar) ? null : Styles.RedText));
        }));
    }

    /// <summary>
    /// The stored text is used unless the value product changed. After that, schedulable forms use
    /// the catalog title of a new or changed product. All other cases fall back to the subclass's
    /// alternate title.
    /// </summary>
    protected LocalizableString GetTitle()
    {
        var productChanged = false;
        if(this is ValueOrderItemForm f)
            productChanged = f.ValueInfoForm.ProductID.HasChanged;

        if(!string.IsNullOrEmpty(Entry.Text) && !productChanged)
            return Entry.Text;

        if(this is SchedulableOrderItemForm sForm)
        {
            var prodIDField = sForm.ValueInfoForm.ProductID;
            if(prodIDField.Value != default && (prodIDField.HasChanged || IsNewItem))
                return Projection<ProductCatalogProjection>.Instance[prodIDField.Value]?.Product?.ProductInfo?.Title;
        }

        return AlternateTitleString();
    }

    protected void EditToggle() => ShowEdit = !ShowEdit;

    protected VNode SaveAsPDFRow(Style style = null)
    {
        // The button turns orange when both the order and this item need shipping.
        var buttonType = OrderItemEntry.GetOrderEntry()?.NeedsShipping is true && OrderItemEntry.NeedsShipping() ? ButtonType.Orange : ButtonType.Primary;
        var lastPrintedDate = OrderItemEntry.LastPrinted;
        var pdfInfo = Projection<ConfigProjection>.Instance.UiConfig.OrderItemPropertyInfo.OrderItemProperties[PropertyType.PDF] as PdfProperty;
        var hideCheckboxSetting = pdfInfo?.HideCheckBox ?? false;
        var floatRight = hideCheckboxSetting ? Styles.FloatRight : null;

        // The PDF row appears only for existing money voucher or tandem items, and only when the
        // config shows PDF in the overview.
        var hide = IsNewItem || !Projection<ConfigProjection>.Instance.UiConfig.OrderItemPropertyInfo.ShowValue(PropertyType.PDF, DisplayOption.Overview);

        if(!hide && OrderItemEntry.OrderItem is not (MoneyVoucherOrderItem or BaseTandemOrderItem)) hide = true;
        if(hide) return null;
		
        // The button both issues PrintOrderItem and serves SaveAsPDF as downloadable content. The
        // printed date appears once LastPrinted is set.
        return Row(style&OrderStyles.RowPaddingRight,
                lastPrintedDate == default ? ACL.UI.React.DOM.Text("", OrderStyles.SaveAsPDFRowDate) : ACL.UI.React.DOM.Text($"{Translation.Printed}: {lastPrintedDate.ToShortDateString()}"),
	            hideCheckboxSetting ? null : CheckBox(Translation.PDFWithBackground, () => PDFWithBackground, b => PDFWithBackground = b, OrderStyles.SaveAsPDFCheckboxWrapper),
                VNodeExtensions.WithStyle(VNodeExtensions.WithContent(Button(Translation.PDF, buttonType, ()
                    => new CommandAction(new PrintOrderItem(OrderItemEntry.OrderID, Entry.OrderItemID)), !IsNewItem),
                    SaveAsPDF), floatRight)
            );
    }

    /// <summary>
    /// Builds a message wrapper for this single item in the default language. It then picks the
    /// item's printable entry and generates a PDF from the template type matching the item. The
    /// background checkbox value is passed inverted.
    /// </summary>
    private IMimeContent SaveAsPDF()
    {
        var messageWrapper = new MessageWrapper(OrderForm.OrderID, [OrderItemID], null, Application.Instance.DefaultLanguage, MessageKind.Template, null, null);

        var printableItem = messageWrapper.PrintableItems.FirstOrDefault(f => f.Item.OrderItemID == OrderItemID);

        // Tandem templates are filtered through IsInvalidEvtaroAttachment, while money voucher
        // templates accept every template. Other item types yield no PDF, and SaveAsPDF returns
        // null.
        var pdf = GetNewOrderItem() switch
        {
            TandemTicketOrderItem => PDF.GeneratePdfFromType<TandemTicketTemplateInfo>(printableItem, !PDFWithBackground,
                pdfTemplateID => !EmailPdfBuilder.IsInvalidEvtaroAttachment(Projection<PdfTemplateProjection>.Instance[pdfTemplateID]?.Info as OrderItemTemplateInfo, printableItem),
                _ => true),
            TandemVoucherOrderItem => PDF.GeneratePdfFromType<TandemVoucherTemplateInfo>(printableItem, !PDFWithBackground,
                pdfTemplateID => !EmailPdfBuilder.IsInvalidEvtaroAttachment(Projection<PdfTemplateProjection>.Instance[pdfTemplateID]?.Info as OrderItemTemplateInfo, printableItem),
                _ => true),
            MoneyVoucherOrderItem => PDF.GeneratePdfFromType<MoneyVoucherTemplateInfo>(printableItem, !PDFWithBackground,
                _ => true,
                _ => true),
            _ => null
        };

        return pdf is null ? null : ACL.MUI.Tools.GetMimeContent(pdf.Name, pdf.Bytes);
    }

    /// <summary>
    /// Carries everything Render shows on a card. Null or default fields make their rows render
    /// empty or be dropped by RenderValue.
    /// </summary>
    public record OrderItemCardRenderObject(
        ContactForm Contact,
        AggregateID<Product> ProductID,
        string Color,
        string PaymentString,
        string DiscountString,
        VNode LocationText,
        string Code,
        string Amount,
        string DepositAmountNeeded,
        ACL.Units.Altitude? Altitude,
        LocalDateTime CurrentDateTime,
        LocalDateTime Appointment,
        bool AppointmentRescheduled,
        DateOnly Expiry,
        DateOnly Redemption,
        VNode RenderAdditionalContent,
        string Comment,
        string OverrideTitle = null,
        VNode RenderAdditionalFooter = null)
    {
        /// <summary>
        /// Builds cards that carry only color, amount, an optional code and an optional footer. The
        /// simple, shipping and payment variants reuse it with no code.
        /// </summary>
        public static OrderItemCardRenderObject FromMoneyVoucherOrderItem(string color, string amount, string code, VNode renderAdditionalFooter = null) =>
            new(null, default, color, null, null, null, code, amount, null, default, default, default, false, default, default, null, null, null, renderAdditionalFooter);

        public static OrderItemCardRenderObject FromSimpleProduct(string color, string amount) => FromMoneyVoucherOrderItem(color, amount, null);

        public static OrderItemCardRenderObject FromShippingItem(string color, string amount) => FromMoneyVoucherOrderItem(color, amount, null);

        public static OrderItemCardRenderObject FromPaymentItem(string color, string amount) => FromMoneyVoucherOrderItem(color, amount, null);

        /// <summary>
        /// Service fee cards carry no amount. Their content goes into RenderAdditionalContent
        /// instead.
        /// </summary>
        public static OrderItemCardRenderObject FromServiceFeeItem(string color, VNode additionalContent) =>
            new(null, default, color, null, null, null, null, null, null, default, default, default, false, default, default, additionalContent, null);
    }
}
