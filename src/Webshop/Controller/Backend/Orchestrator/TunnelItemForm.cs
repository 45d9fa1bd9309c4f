/*
 * Edit form for one tunnel order item. It seeds its fields from the stored TunnelOrderItem and
 * reruns product validation when flight count, flight duration, date or location change. It then
 * builds either a TunnelOrderItem or a ProTunnelOrderItem from the field values. The fun/pro
 * toggle decides that subtype, the card color and whether the order email must resolve to an
 * account. Candidate products come from the catalog, matched on rounds, round duration, location
 * and validity on the chosen date, or on today for vouchers.
 */
using ACL.CSS;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Account;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.OrderItems;
using BC.Webshop.Config;
using Ical.Net.CalendarComponents;
using System.Linq;
using static ACL.MUI.DOM;
using Translations = BC.Webshop.Translation;
using Timer = System.Timers.Timer;
using TunnelProductInfo = BC.Products.TunnelProductInfo;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class TunnelItemForm : SchedulableOrderItemForm
{
	private readonly EditField<int> NumberOfFlights;
	/// <summary>
	/// The constructor assigns this readonly field again with the stored duration; both versions
	/// reject zero or negative durations.
	/// </summary>
	private readonly TimeEditField FlightDuration = new
	(
		TimeOnly.MinValue,
		false, 
		x => ErroneousState.NotZeroOrNegativeTimeSpan(x.ToTimeSpan())
	);
	private readonly EditField<string> Text;

	public override EditField<AggregateID<Location>> LocationID { get; }
	public BoolEditField IsProflyer { get; }

    /// <summary>
    /// True when pro is selected but the order email does not resolve to an account.
    /// </summary>
    public bool HasNoAccountButIsProFlyer => IsProflyer.Value && Projection<AccountProjection>.Instance[OrderEmailValue()] == null;
	private readonly Func<string> OrderEmailValue;
	private TunnelOrderItem TunnelOrderItem;

	public TunnelItemForm(OrderItemEntry entry, OrderForm orderForm, LocalDateTime currentDateTime, Func<string> orderEmailValue, OrchestratorState state)
		: base(entry, currentDateTime, orderForm, state)
	{
		// A null delegate is replaced with one returning null, so later calls never need to check
		// the delegate itself.
		OrderEmailValue = orderEmailValue ?? (() => null);
		// For any other entry type, the error is logged and the log call's value, given
		// TunnelOrderItem.Default(), is used as the item.
		TunnelOrderItem = Entry as TunnelOrderItem ?? BC.Log.Error($"{Entry.GetType().FullName} is not implemented", TunnelOrderItem.Default());
		var duration = TunnelOrderItem.Duration;
		// A missing duration gives 1, and values below 1 are raised to 1. For example, a stored
		// count of 0 shows 1.
		NumberOfFlights = new(() => Math.Max(duration?.NumberOfFligths ?? 1, 1), int.Parse, ErroneousState.NoLower1Number);
		FlightDuration = new(TimeOnly.FromTimeSpan(duration?.FlightDuration ?? TimeSpan.Zero), true, x => ErroneousState.NotZeroOrNegativeTimeSpan(x.ToTimeSpan()));
		Text = new(() => TunnelOrderItem.Remarks);
		IsProflyer = new(() => TunnelOrderItem is ProTunnelOrderItem);
		var tunnels = Projection<LocationProjection>.Instance[ScheduleType.Tunnel].ToArray();
		var mostRecent = Projection<LocationProjection>.Instance.GetMostRecentLocation(OrderItemID);
		// Uses the item's most recent location if one exists; otherwise the sole tunnel when
		// exactly one exists. With two tunnels and no history, no location is chosen.
		LocationID = new(() => mostRecent != default ? mostRecent : tunnels.Length == 1 ? tunnels[0].LocationID : default);

		NumberOfFlights.ValueChanged += (_, _) => RevalidateProduct();
		FlightDuration.ValueChanged += (_, _) => RevalidateProduct();
		LocationID.ValueChanged += (_, _) => RevalidateLocationProduct();
		Date.ValueChanged += (_, _) => RevalidateProduct();
		// New items are validated at once unless they came from a voucher redemption.
		if (IsNewItem && !State.IsVoucherRedemptionResult(entry.OrderItem.OrderItemID))
			RevalidateProduct();
	}

	protected override OrderItemCardRenderObject GetCurrentRenderObject()
	{
		var color = Projection<ConfigProjection>.Instance.UiConfig.GetOrderItemColor(IsProflyer.Value ? OrderItemType.ProTunnel : OrderItemType.FunTunnel);

		var paymentString = Entry.OrderItemID.PaymentTranslation();
		
		return new OrderItemCardRenderObject
		(
			Contact: Contact,
			ProductID: ValueInfoForm.ProductID.Value, 
			Color: color, 
			PaymentString: paymentString,
			LocationText: null, Code: TunnelOrderItem.Code?.Code, DepositAmountNeeded: null, Expiry: default, Redemption: default, RenderAdditionalContent: null, Comment: Text.Value,
			DiscountString: null, 
			Amount: ValueInfoForm.Amount.GrossAmount.ToCurrencyString(), 
			Altitude: null, 
			CurrentDateTime: CurrentDateTime,
			Appointment: DateAndTime,
			AppointmentRescheduled: DateAndTimeChanged
		);
	}

	private VNode RenderJumpTypeSelection()
	{
		var user = string.IsNullOrEmpty(OrderEmailValue()) ? null : Projection<AccountProjection>.Instance[OrderEmailValue()]?.AccountID;
		return Row
		(
			Row
			(
				OrderStyles.JumpTypeSelectionContainer,
				RenderJumpTypeButton(Translations.Fun, () => !IsProflyer.Value, OrderStyles.Left),
				RenderJumpTypeButton(Translations.Pro, () => IsProflyer.Value, OrderStyles.Right)
			)
		);
	}

	/// <summary>
	/// True when pro is selected and the email is empty or matches no account.
	/// </summary>
	public bool AccountCreationNeeded()
    {
		var user = string.IsNullOrEmpty(OrderEmailValue()) ? null : Projection<AccountProjection>.Instance[OrderEmailValue()]?.AccountID;
		return IsProflyer.Value && user == default;
    }

	/// <summary>
	/// Date and time inputs appear only while SetDateManually is on, and Close is disabled while
	/// the form has errors.
	/// </summary>
	protected override VNode RenderEdit() => Div
	(
		OrderStyles.TandemEdit,

		RenderProductFlyout(AdditionalFlyoutOnclick),
		SetDateManually.Render(Translations.SetDateManually),
        !SetDateManually.Value ? null :
        Row
        (
            Date.Render(Translations.ManualDate),
            Time.Render(Translations.ManualTime)
        ),
		RenderLocationSelection(ScheduleType.Tunnel),
		RenderJumpTypeSelection(),
        Row
		(
			NumberOfFlights.Render(Translations.NumberOfFlights, BasicStyles.W10C),
            FlightDuration.Render(Translations.FlightDuration, BasicStyles.W10C, isTimeSpan: true),
			ValueInfoForm.RenderPrice()
        ),
        Contact.RenderOrderItemEdit(),
        Text.Render("Text"),
		Button(T.Close, onclick: () => ShowEdit = false, canSubmit: !HasErrors).WithStyle(OrderStyles.MarginLeft)
	);

    /// <summary>
    /// selected is evaluated at render time to add MarkerStyles.Selected, and a click on either
    /// button flips IsProflyer.
    /// </summary>
    private VNode RenderJumpTypeButton(string title, Func<bool> selected, Style leftRight) => Div
    (
        OrderStyles.TextButton & leftRight & (selected() ? MarkerStyles.Selected : null),
        onclick: () => IsProflyer.Value = !IsProflyer.Value,
        ACL.UI.React.DOM.Text(title)
    );


    /// <summary>
    /// Only existing items in existing orders are reloaded from the order projection.
    /// </summary>
    protected override void OnReset()
	{
		if (!IsNewOrder && !IsNewItem)
			TunnelOrderItem = Projection<OrderProjection>.Instance[OrderItemEntry.OrderID]?[Entry.OrderItemID]?.OrderItem as TunnelOrderItem;
    }


    /// <summary>
    /// The account ID is set only for pro items with a matching account. Quantity is fixed at 1
    /// with the current amount, and Remarks is applied last through with, so it applies to both
    /// subtypes.
    /// </summary>
    protected override TunnelOrderItem GetNewOrderItemWithoutMetadata()
    {
		var user = Projection<AccountProjection>.Instance[OrderEmailValue()];

		var accountID = IsProflyer.Value && user != null ? user.AccountID : default;
		var contacts = new[] { Contact.GetNewContactInfo() };
		var duration = new SimpleTunnelDuration()
		{
			FlightDuration = FlightDuration.Value.ToTimeSpan(),
			NumberOfFligths = NumberOfFlights.Value
		};
		var title = GetTitle();

		TunnelOrderItem item;
        if (IsProflyer.Value)
            item = new ProTunnelOrderItem(OrderItemID, title, ValueInfoForm.ProductID.Value, ValueInfoForm.GetNewValueInfo(), new IntegerQuantityInfo(1, ValueInfoForm.GetNewValueInfo().Amount), contacts, duration, default(TunnelMinuteType), default(SpecialTunnelType), accountID, null);
        else
            item = new TunnelOrderItem(OrderItemID, title, ValueInfoForm.ProductID.Value, ValueInfoForm.GetNewValueInfo(), new IntegerQuantityInfo(1, ValueInfoForm.GetNewValueInfo().Amount), contacts, duration, default(TunnelMinuteType), default(SpecialTunnelType), null);

		return item with { Remarks = Text.Value };
    }

    public override void CalculatePrice()
    {
		//Should overwite this function, so the price isn't updated on validations
    }

    protected override LocalizableString AlternateTitleString() => IsVoucher ? Translations.TunnelVoucher.ToLocalizableString() : Translations.Tunnel.ToLocalizableString();
	/// <summary>
	/// Returns an empty array when the catalog projection is null.
	/// </summary>
	protected override ProductEntry[] GetProducts() {
		var dateToCheck = IsVoucher ? Sys.Time.Today : Date.Value;
		return Projection<ProductCatalogProjection>.Instance?
			.SelectMany(sm => sm.Products.Values)?
			.Where
			(
				w =>
				w.Product is TunnelProductInfo info &&
				w.IsValid(dateToCheck, out _) &&
				info.NumberOfRounds == NumberOfFlights.Value &&
				info.RoundDuration == FlightDuration.Value.ToTimeSpan() &&
				info.Locations.Any(a => a == LocationID.Value)
			).ToArray() ?? [];
    }

	/// <summary>
	/// Uses the same five conditions as GetProducts, so a product counts as invalid whenever
	/// GetProducts would leave it out.
	/// </summary>
	protected override bool InvalidProduct(ProductEntry product) {
        var dateToCheck = IsVoucher ? Sys.Time.Today : Date.Value;
		return !(product.Product is TunnelProductInfo info &&
            product.IsValid(dateToCheck, out _) &&
            info.RoundDuration == FlightDuration.Value.ToTimeSpan() &&
            info.NumberOfRounds == NumberOfFlights.Value &&
            info.Locations.Any(a => a == LocationID.Value));
    }
}
