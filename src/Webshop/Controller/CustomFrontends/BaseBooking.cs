
/*
 * Builds the shared booking page for webshop frontends as one column: location choice, quantity,
 * calendar and time slots (or a voucher quantity field), the cart, price adjustments, total,
 * remark, shipping, payment, terms, contact data and checkout buttons. Subclasses supply
 * GetSelection, which turns a chosen date and time into a cart item, and the cart rendering. Click
 * handlers change the shared fields Tickets, SelectedLocation, DateSelection, Quantity and
 * HideSlotSelection, and the next Render reads them. A typical ticket flow is a location click,
 * then a date click, then a slot click that adds Quantity selections to Tickets and scrolls to the
 * cart. Totals sum gross amounts of the cart's order items, using deposits instead when a deposit
 * argument is present, and payment callbacks render a thank-you or retry buttons.
 */
using ACL.ES;

using ACL.MQ;

using ACL.MUI;
using ACL.MUI.Components;
using ACL.Sys;
using static ACL.Sys.SearchQuery;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using static MainApp.Webshop.Controller.CustomFrontends.TakeOff.TakeOffBooking;
using Newtonsoft.Json;
using static MainApp.Webshop.Controller.CustomFrontends.SelfScheduling.ScheduleForm;
using ACL.UI.React;
using ACL.UI.Manager;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Course;
using BC.Products;
using BC.Location;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.Invoice;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.Person;

namespace MainApp.Webshop.Controller.CustomFrontends
{
	public abstract partial class BaseBooking : ApplicableForm
	{
		/// <summary>
		/// Shared style that every render method combines with each element's own style via &amp;,
		/// so all marked elements share one look.
		/// </summary>
		public static Style MarkerStyle { get; } = SelfScheduling.ScheduleForm.GetMarkerStyle();
		/// <summary>
		/// Tunnel shops schedule by duration and every other shop type by logistic slots; its
		/// single-location id is what slot lookups and product checks use.
		/// </summary>
		private readonly Backend.LocationSelectionModule Locations;
		protected UITimeSlot? CurrentTimeSlot;
		protected readonly VoucherType TicketType;
		/// <summary>
		/// The cart: slot, voucher and continue-shopping handlers append to it, and totals,
		/// rendering and GetCartItems read from it.
		/// </summary>
		protected readonly FormList<CartItemBase> Tickets = new(() => null);
		protected readonly EditField<AggregateID<Location>> SelectedLocation = new(() => default);
		protected readonly DateEditField DateSelection = new(() => default);
		protected readonly EditField<SmsSendingPermission> SmsPermission = new(() => Projection<ConfigProjection>.Instance.EmailConfig.SmsSendingPermission);
		protected readonly FrontendForms.TosForm TosForm = new();
		protected readonly FrontendForms.ContactOrAccountForm ContactOrAccount = new(FrontendForms.ContactOrAccountForm.FormType.ContactOnly);
		/// <summary>
		/// Defaults to 1; the slot and voucher handlers add this many selections and then set it
		/// back.
		/// </summary>
		protected readonly EditField<int> Quantity = new(() => 1, int.Parse);
		/// <summary>
		/// Set once a slot is picked so the slot row disappears; location clicks, date clicks and
		/// continue shopping clear it again.
		/// </summary>
		protected bool HideSlotSelection;
		/// <summary>
		/// Identity objects used both as render keys and as scroll targets for UIContext.ScrollTo.
		/// </summary>
		protected readonly object LocationKey = new(), CalendarKey = new(), SlotsKey = new(), CartKey = new();
		protected readonly EditField<string> Coupon = new(() => null, s => s);
		public override IContactForm Contact => ContactOrAccount;
		/// <summary>
		/// Deposit mode is on whenever a "deposit" startup argument exists, whatever its value.
		/// </summary>
		public override bool UseDeposit => GetArg("deposit") != null;
		public virtual VNode? RenderCouponInput() => null;
		private AggregateID<Person> GetPersonID() => ContactOrAccount.GetPersonID();
		public override AggregateID<Person> PersonID => GetPersonID();
		public override FrontendForms.PriceAdjustingItemsForm PriceAdjustingItemsForm { get; } = new();
		protected virtual bool HideQuantitySelection { get; } = false;

		public override EditField<string> Remark { get; } = new(() => null, s => s);
		protected abstract CartItemBase GetSelection(LocalDateTime dateTime);
		protected abstract VNode RenderTicketsWithSelection();
		public abstract bool ShowPaymentRender { get; }
		public abstract bool ShowCustomerRender { get; }

		/// <summary>
		/// Tunnel shops get duration scheduling for locations; the cart, price-adjustment, terms
		/// and contact sub-forms are passed to RegisterForms of the base form.
		/// </summary>
		public BaseBooking(ShopType shopType, VoucherType ticketType) : base(shopType)
		{
			TicketType = ticketType;
			Locations = new(shopType == ShopType.Tunnel ? ScheduleType.Duration : ScheduleType.Logistic);
			RegisterForms([Tickets, PriceAdjustingItemsForm, TosForm, ContactOrAccount]);
		}

		/// <summary>
		/// A bookable slot on one date and time; availability is computed from delegates at each
		/// call, so it reflects the cart at that moment.
		/// </summary>
		public record UITimeSlot(DateOnly Date, TimeOnly Time, ShopType Type, Func<IEnumerable<CartItemBase>> Selections, Func<int, int> AvailableSpacePerQuantityOrSeconds, Func<LocalDateTime, CartItemBase> NewSelection, Style CustomText, SlotEntry? Slot = null)
		{
			/// <summary>
			/// Chosen once, when the record type is initialised, from the application's customer
			/// setting.
			/// </summary>
			internal static Style CustomerSpecificChildStyle = Application<MainApp.Application>.Instance.Customer == Customers.TakeOff ? MainApp.Webshop.Controller.CustomFrontends.CartStyles.TakeOffQuantity : MainApp.Webshop.Controller.CustomFrontends.CartStyles.QuantitySingleSlot;
			public LocalDateTime DateTime { get; } = new(Date, Time);
			public bool HasSpace => AvailableSpace() > 0;

			/// <summary>
			/// Builds a sample selection for this slot and measures it: if it holds tunnel items,
			/// the sum of their full durations in seconds, otherwise the count of items that are
			/// not tandem voucher items. Example: tunnel items of 60 and 120 seconds give 180;
			/// three other items, one of them a tandem voucher, give 2.
			/// </summary>
			private int QuantityModifier()
			{
				IEnumerable<OrderItem> items = NewSelection(DateTime).GetOrderItems();
				IEnumerable<TunnelOrderItem> tunnelOrderItems = items.OfType<TunnelOrderItem>();
				return tunnelOrderItems.Any() ? tunnelOrderItems.Sum(tunnel => (int)tunnel.Duration.GetFullDuration().TotalSeconds) : items.Where(item => item is not TandemVoucherOrderItem).Count();
			}

			/// <summary>
			/// Cart usage already at this exact date and time, summed from each selection's
			/// UsedTimeOrQuantity.
			/// </summary>
			private int QuantityUsedLocally() => Selections().Where(w => w.Date == Date && w.Time == Time).Sum(s => s.UsedTimeOrQuantity());

			/// <summary>
			/// Capacity reported for one selection's size minus what the cart already uses here;
			/// capacity 5 with 3 used locally gives 2, and HasSpace stays true while this is above
			/// zero.
			/// </summary>
			public int AvailableSpace() => AvailableSpacePerQuantityOrSeconds(QuantityModifier()) - QuantityUsedLocally();
			/// <summary>
			/// The time is marked selected when the current slot's time equals this one (the date
			/// is not compared); a click hands this slot to selectTimeSlot.
			/// </summary>
			public VNode RenderSingleSlot(Func<UITimeSlot?> getCurrentTimeSlot, Action<UITimeSlot> selectTimeSlot) => DOM.Text(Time.ToShortTimeString(), CartStyles.QuantityTimeChildSingleSlot & MarkerStyle & (getCurrentTimeSlot()?.Time == Time ? MarkerStyles.Selected : null), () => selectTimeSlot(this));
		}

		public decimal TotalTicketAmount => GetTotalTicketAmount();

		/// <summary>
		/// Null input gives null. Gross amount comes only from value order items, deposit only when
		/// the catalog product is a deposit product; otherwise each stays 0.
		/// </summary>
		public static (decimal grossAmount, decimal deposit)? GetAmountAndDeposit(OrderItem? item)
		{
			decimal deposit = 0;
			decimal grossAmount = 0;
			if(item is null) return null;
			if(item is IValueOrderItem valueItem) grossAmount = valueItem.ValueInfo.Amount.GrossAmount;
			if(Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[item.ProductID]?.Product is BC.Products.IDepositProduct product) deposit = product.DepositAmount;
			return (grossAmount, deposit);
		}

		/// <summary>
		/// Example: items (gross 100, deposit 30) and (gross 50, deposit 0) sum to 150 normally and
		/// to 80 in deposit mode, because an item without deposit falls back to its gross amount.
		/// </summary>
		public decimal GetTotalTicketAmount()
		{
			// amounts is a lazy sequence, so each Sum below walks the cart again.
			var amounts = Tickets.SelectMany(ticket => ticket.GetOrderItems().Select(GetAmountAndDeposit)).WhereNotNull();
			decimal sum = amounts.Sum(tuple => tuple.grossAmount);

			if(UseDeposit)
				sum = amounts.Sum(tuple => tuple.deposit > 0 ? tuple.deposit : tuple.grossAmount);


			// Gross amounts of additional value items are always added on top, in deposit mode
			// too.
			return sum + GetAdditionalItems().OfType<IValueOrderItem>().Select(v => v.ValueInfo.Amount).Sum().GrossAmount;
		}

		/// <summary>
		/// Money voucher values are subtracted and the result clamped at zero, so 80 in tickets
		/// against a 100 voucher gives 0, not -20.
		/// </summary>
		public override decimal GetTotalAmount() => Math.Max(GetTotalTicketAmount() - PriceAdjustingItemsForm.GetMoneyVoucherMaxValues(), 0);

		/// <summary>
		/// Container arguments win over session startup arguments; null when neither has the name.
		/// </summary>
		internal static string? GetArg(string argName)
		{
			IArguments embedArgs = Session.Instance.StartupInfo.AppContainerArguments;
			IArguments args = Session.Instance.StartupInfo.Arguments;
			return embedArgs[argName] ?? args[argName];
		}

		/// <summary>
		/// Only TwoForOne shops depend on the product argument; they count as invalid when it
		/// matches no valid multiple-jumps product.
		/// </summary>
		private bool IsInvalidMultipleJumpsArgument()
		{
			if(Type != ShopType.TwoForOne)
				return false;
			return GetMultipleProductByIdentity() == null;
		}

		/// <summary>
		/// Case-insensitive match of the product argument against ProductIdentity of valid catalog
		/// products of the multiple-jumps kind; the first match wins, and a missing or empty
		/// argument gives null.
		/// </summary>
		private static MultipleJumpsProductInfo? GetMultipleProductByIdentity()
		{
			string? product = GetArg("product");
			if(string.IsNullOrEmpty(product)) return null;
			return Projection<ProductCatalogProjection>.Instance.GetAllProducts().Where(p => p.IsValid(out _)).Select(p => p.Product).OfType<MultipleJumpsProductInfo>().FirstOrDefault(m => product.Equals(m.ProductIdentity, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// isUnDiscountable is true only when every product in the cart is undiscountable or lacks
		/// catalog info; an empty cart also gives true, since All over no groups is true.
		/// </summary>
		public virtual VNode Render(bool hideQuantityHover = false)
		{
			if(IsInvalidMultipleJumpsArgument()) return DOM.Div(null, null, null);
			if(Type == ShopType.MoneyVoucher) return RenderMoneyVoucherShop();
			bool isUnDiscountable = Tickets.GroupBy(g => g.GetProductID()).All(p => Projection<ProductCatalogProjection>.Instance[p.Key]?.Product.ProductInfo?.UnDiscountable ?? true);
			// Child order is page order. Voucher shops get the quantity field, ticket shops get
			// quantity, calendar and slots, and any other ticket type logs an error and renders
			// nothing in that place.
			return DOM.Col(
						BasicStyles.AlignItemsCenter,
						RenderLocationSelection(),
						TicketType switch
						{
							VoucherType.Voucher => RenderVoucherBooking(),
							VoucherType.Ticket  => RenderAppointmentBooking(hideQuantityHover),
							_                   => Log.Error<VNode?>($"{TicketType} not implemented", null)
						},
						RenderTicketsWithSelection(),
						!Tickets.Any() ? null : PriceAdjustingItemsForm.Render(isUnDiscountable),
						FrontendForms.RenderTotalAmount(Tickets.Select(t => t.GetOrderItem()).WhereNotNull(), TotalTicketAmount, MarkerStyle, PriceAdjustingItemsForm.GetVoucherPaymentEntries()),
						RenderCustomerRemark(),
						RenderShipment(),
						PaymentSelectionForm.Render(MarkerStyle, !Tickets.Any()),
						TosForm.Render(ShowPaymentRender, MarkerStyle),
						RenderContactForm(),
						RenderCouponInput(),
						RenderButtons()
				);
		}

		/// <summary>
		/// Same layout as Render but without location selection and price adjustments, and the
		/// total gets no voucher payment entries.
		/// </summary>
		private VNode RenderMoneyVoucherShop()
		{
			return DOM.Col(
				BasicStyles.AlignItemsCenter,
				RenderVoucherBooking(),
				RenderTicketsWithSelection(),
				FrontendForms.RenderTotalAmount(Tickets.Select(t => t.GetOrderItem()).WhereNotNull(), TotalTicketAmount, MarkerStyle, []),
				RenderCustomerRemark(),
				RenderShipment(),
				PaymentSelectionForm.Render(MarkerStyle, !Tickets.Any()),
				TosForm.Render(ShowPaymentRender, MarkerStyle),
				RenderContactForm(),
				RenderCouponInput(),
				RenderButtons());
		}

		/// <summary>
		/// Quantity comes first because the calendar's availability checks use Quantity.Value.
		/// </summary>
		private VNode RenderAppointmentBooking(bool hideQuantityHover) => DOM.Fragment(
				RenderQuantitySelection(hideQuantityHover),
				RenderCalendar(Quantity.Value),
				RenderAvailableTimeSlots());

		/// <summary>
		/// The config entry depends on shop type and, for tandem shops, on voucher versus ticket;
		/// the remark box appears only when that entry allows it and the cart is not empty.
		/// </summary>
		private VNode? RenderCustomerRemark()
		{
			var frontEndConfig = Projection<ConfigProjection>.Instance.UiFrontendConfig;
			WebshopFrontendOrderItemInfo configInfo = Type switch
			{
				ShopType.Tandem => TicketType == VoucherType.Voucher ? frontEndConfig.Voucher : frontEndConfig.Ticket,
				ShopType.MoneyVoucher => frontEndConfig.MoneyVoucher,
				ShopType.TwoForOne => frontEndConfig.MultipleJumps,
				_ => frontEndConfig.Ticket
			};

			if(!configInfo.AllowCustomerRemark || Tickets.Count < 1)
				return null;

			return DOM.Div(
			CartStyles.EvtaroSelectionContainer & MarkerStyle,
			// Divider
				DOM.Div(CartStyles.Line),
			// Customer remark section
				Remark.RenderTextArea(frontEndConfig.Headlines.Remark, Styles.WFull, Size.Normal).AndStyle(Styles.P4 & Styles.PL2 & Styles.WFull));
		}

		private VNode? RenderQuantitySelection(bool hideQuantityHover)
		{
			// Hidden when the selected location has no valid products of this ticket type today.
			if(!SelectedLocation.Value.HasValidTandemProducts(Time.Today, TicketType)) return null;

			Style? hideHover = hideQuantityHover ? MainApp.Webshop.Controller.CustomFrontends.CartStyles.NoHover : null;
			InternationalString title = Application<MainApp.Application>.Instance.Customer == Customers.TakeOff ? Translation.SelectQuantityTakeOff : Translation.SelectQuantity;
			// Buttons run from 1 to this maximum, so a maximum of 0 shows none; clicking one sets
			// Quantity.
			int maxQuantity = Projection<ConfigProjection>.Instance.UiFrontendConfig.MiscellaneousSettings.MaximumTicketQuantity;
			LocalizableString headline = Projection<ConfigProjection>.Instance.UiFrontendConfig.Headlines.Quantity;
			return DOM.Col(
				Styles.WFull,
				DOM.H3(headline, MainApp.Webshop.Controller.CustomFrontends.CartStyles.Headline & MarkerStyle),
				DOM.WrappingRow(
				Styles.MLAuto & Styles.MRAuto,
				DOM.Fragment(Enumerable.Range(1, maxQuantity).Select(quantity =>
					DOM.Text(
						quantity.ToString(),
						UITimeSlot.CustomerSpecificChildStyle & (Quantity.Value == quantity ? MarkerStyles.Selected : hideHover) & MarkerStyle,
						() => Quantity.Value = quantity)))));
		}

		private VNode? RenderAvailableTimeSlots()
		{
			// Hidden when the location has no valid products on the chosen date, after a slot was
			// picked, or when the day has no slots.
			if(!SelectedLocation.Value.HasValidTandemProducts(DateSelection.Value, TicketType)) return null;
			UITimeSlot[] timeSlots = GetSlots().OrderBy(s => s.Time).ToArray();
			LocalizableString title = Projection<ConfigProjection>.Instance.UiFrontendConfig.Headlines.AppointmentTime;
			if(DateSelection is null || HideSlotSelection || !timeSlots.Any()) return null;
			return DOM.Fragment(
				DOM.H3(title, MainApp.Webshop.Controller.CustomFrontends.CartStyles.Headline & MarkerStyle),
				DOM.WrappingRow(
					MainApp.Webshop.Controller.CustomFrontends.CartStyles.QuantityTimeRowSingleSlot,
					DOM.Fragment(timeSlots.Select(s => s.RenderSingleSlot(() => null, ts =>
				{
					// Adds Quantity selections at the slot's date and time, so quantity 3 adds
					// three cart items; then the slots are hidden and quantity goes back to 1.
					for(int i = 0; i < Quantity.Value; i++) Tickets.Add(GetSelection(ts.DateTime));
					UIContext.ScrollTo(CartKey);
					HideSlotSelection = true;
					Quantity.Value = 1;
				}))))).WithKey(SlotsKey);
		}

		private VNode? RenderVoucherBooking() => DOM.Fragment(
				RenderVoucherSelection()
				);
		/// <summary>
		/// Hidden when the subclass hides quantity, or when no location is chosen in shops other
		/// than money voucher shops, which need none.
		/// </summary>
		protected virtual VNode? RenderVoucherSelection()
		{
			if(HideQuantitySelection) return null;
			if(SelectedLocation.Value == default && Type != ShopType.MoneyVoucher) return null;
			return DOM.Div(
						Quantity.Render(Translation.Quantity, BasicStyles.W30C),
						DOM.Div(MainApp.Webshop.Controller.CustomFrontends.CartStyles.CheckoutButton & MainApp.Webshop.Controller.CustomFrontends.CartStyles.ButtonBackground & MarkerStyle,
								() =>
								{
									// Voucher selections carry the default date and time; Reset
									// returns Quantity to its default of 1.
									for(int i = 0; i < Quantity.Value; i++) Tickets.Add(GetSelection(default));
									Quantity.Reset();
									UIContext.ScrollTo(CartKey);
								}, Translation.AddVoucher)
			);
		}

		/// <summary>
		/// Shows the configured thank-you text; the Ok button appears only when onclick is given.
		/// </summary>
		private static VNode RenderThankYou(string email, Action? onclick = null, Style? customButtonStyle = null)
		{
			return DOM.Col(CartStyles.ThankYouContainer,
							DOM.Text(Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.PaymentThankYou], CartStyles.ThankYouTextBig),
							onclick == null ? null : DOM.Text("Ok", MainApp.Webshop.Controller.CustomFrontends.CartStyles.ThankYouTextOk & customButtonStyle, onclick));
		}

		/// <summary>
		/// First enabled location with valid products today whose title contains mode, ignoring
		/// case; null when none does.
		/// </summary>
		private LocationEntry? GetLocation(string mode)
		{
			var airfields = Locations.EnabledLocations
				.Where(a => a.HasValidTandemProducts(Time.Today, TicketType))
				.ToArray();
			return airfields
				.Where(a => a.Info.Title.Contains(mode, StringComparison.OrdinalIgnoreCase))
				.FirstOrDefault();
		}

		/// <summary>
		/// Lazily filters locations by the lowercased mode argument: one value drops titles
		/// containing a given word, several values keep a single title match, no argument yields
		/// all, and an unrecognised value yields nothing because no case matches.
		/// </summary>
		private IEnumerable<LocationEntry> GetLimitedLocations()
		{
			var airfields = Locations.EnabledLocations
				.Where(a => a.HasValidTandemProducts(Time.Today, TicketType))
				.ToArray();

			IArguments embedArgs = Session.Instance.StartupInfo.AppContainerArguments;
			IArguments args = Session.Instance.StartupInfo.Arguments;
			// Same precedence as GetArg: container arguments first.
			string? mode = embedArgs["mode"] ?? args["mode"];

			switch(mode?.ToLower())
			{
				case "festland":
					var airfieldsWithoutSylt = airfields
						.Where(a => !a.Info.Title.Contains("sylt", StringComparison.OrdinalIgnoreCase))
						.ToArray();
					if(!airfieldsWithoutSylt.Any()) yield break;
					foreach(var entry in airfieldsWithoutSylt) yield return entry;
					yield break;
				case "sylt":
					var sylt = GetLocation("sylt");
					if(sylt == null) yield break;
					yield return sylt;
					yield break;
				case "karlshöfen":
					var karlshöfen = GetLocation("karlshöfen");
					if(karlshöfen == null) yield break;
					yield return karlshöfen;
					yield break;
				case "stade":
					var stade = GetLocation("stade");
					if(stade == null) yield break;
					yield return stade;
					yield break;
				case "lüchow":
					var luechow = GetLocation("lüchow");
					if(luechow == null) yield break;
					yield return luechow;
					yield break;
				case "hüttenbusch":
					var huettenbusch = GetLocation("hüttenbusch");
					if(huettenbusch == null) yield break;
					yield return huettenbusch;
					yield break;
				case null:
					foreach(var af in airfields) yield return af;
					yield break;
			}
		}

		protected virtual VNode? RenderLocationSelection()
		{
			// With exactly one location left it is enabled and all others deselected, so later
			// single-location lookups point at it.
			var airfields = GetLimitedLocations().ToArray();
			if(airfields.Length == 1) Locations.EnableAndDeselectOthers(airfields.Select(entry => entry.LocationID));

			// Under one customer setting, some mode and ticket-type combinations preselect the
			// first location and skip the picker entirely.
			if(Application<MainApp.Application>.Instance.Customer == Customers.AlvaTro)
			{
				IArguments embedArgs = Session.Instance.StartupInfo.AppContainerArguments;
				IArguments args = Session.Instance.StartupInfo.Arguments;
				string? mode = embedArgs["mode"] ?? args["mode"];

				switch(mode?.ToLower())
				{
					case "festland":
						if(airfields.Any() && TicketType == VoucherType.Voucher)
						{
							SelectedLocation.Value = airfields.First().LocationID;
							return null;
						}

						break;
					case "sylt":
						if(airfields.Length == 1)
						{
							SelectedLocation.Value = airfields.First().LocationID;
							return null;
						}

						break;
					default:
						if(TicketType == VoucherType.Ticket && airfields.Length == 1)
						{
							SelectedLocation.Value = airfields.First().LocationID;
							return null;
						}

						break;
				}
			}

			// Zero locations show a no-voucher text; one location is selected silently; two or
			// more get a clickable list.
			if(airfields.Length == 0) return DOM.Text(Translation.NoVoucherToSell);
			else if(airfields.Length == 1)
			{
				SelectedLocation.Value = Locations.SingleLocationIDOrDefault;
				return null;
			}

			var title = Projection<ConfigProjection>.Instance.UiFrontendConfig.Headlines.Location;
			// Clears the date and reveals slots again, since an earlier date or slot may not fit
			// the new location.
			void SelectLocation(AggregateID<Location> id)
			{
				DateSelection.Value = default;
				HideSlotSelection = false;
				SelectedLocation.Value = id;
				Locations.EnableAndDeselectOthers(id);
			}
			return DOM.Div(
				DOM.H3(title, MainApp.Webshop.Controller.CustomFrontends.CartStyles.Headline & MarkerStyle),
				DOM.Row(
					BasicStyles.FlexWrap & Styles.MLAuto & Styles.MRAuto,
					DOM.Fragment(airfields.Select(s =>
						DOM.Div(
							MainApp.Webshop.Controller.CustomFrontends.CartStyles.SelectableLocationText & MarkerStyle & (SelectedLocation.Value == s.LocationID ? MarkerStyles.Selected : null),
							() => SelectLocation(s.LocationID),
							DOM.Text(s.Info.Title, Styles.TextBase),
							DOM.Text(s.Info.Description, Styles.TextSm))))
				)).WithKey(LocationKey);
		}

		protected virtual VNode? RenderCalendar(int quantity = 1)
		{
			// Nothing to show until a location is chosen when several are enabled.
			if(SelectedLocation.Value == default && Locations.EnabledLocations.Count() > 1) return null;

			var location = Projection<LocationProjection>.Instance[SelectedLocation.Value];
			// If the location has no valid slots for this quantity within a year from today, a
			// configured maximum-quantity text replaces the calendar.
			if(location is not null && !location.AnyValidTimeSlotsForExpiration(Time.Today.AddYears(1), quantity))
				return DOM.H4(
					Projection<ConfigProjection>.Instance.FrontEndTextConfig.TextTemplates[FrontEndTextType.AppointmentQuantityMax]?.Text,
					MainApp.Webshop.Controller.CustomFrontends.CartStyles.NoSpaceInSlot);
			// Customer-specific part renderers; null leaves the calendar's default rendering.
			CalendarComponent.CalendarPartRenderer? calendarRenderer = Application<MainApp.Application>.Instance.Customer switch
			{
				Customers.AlvaTro => new TandemSkyDive.EvtaroCalendarPartRenderer(),
				Customers.TakeOff  => new TakeOff.TakeOffBooking.TakeOffCalendarPartRenderer(),
				_                  => null
			};
			// Tells the calendar which month to open on.
			var firstDateWithSlots = GetFirstDateWithSlots(EntryIsSelectable(quantity), Time.Today);
			var headline = Projection<ConfigProjection>.Instance.UiFrontendConfig.Headlines.AppointmentDate;
			return DOM.Div(MainApp.Webshop.Controller.CustomFrontends.CartStyles.CalendarWrapper & MarkerStyle,
						  DOM.H3(headline, MainApp.Webshop.Controller.CustomFrontends.CartStyles.Headline & MarkerStyle),
					   CalendarComponent.Use(EntryIsSelectable(quantity),
												date => date == DateSelection.Value,
												date =>
												{
													// Picking a date reveals slots, drops any current
													// slot and scrolls to the slot row.
													HideSlotSelection = false;
													DateSelection.Value = date;
													UIContext.ScrollTo(SlotsKey);
													CurrentTimeSlot = null;
												},
												calendarPartRenderer: calendarRenderer,
												firstDateWithSlots: firstDateWithSlots)
					   ).WithKey(CalendarKey);
		}

		/// <summary>
		/// Scans month by month, up to maxMonths, and returns currentDate shifted to the first
		/// month that has any selectable day, or default when none. Example: from 15 March with the
		/// first free day on 3 April it returns 15 April, not 3 April.
		/// </summary>
		public static DateOnly GetFirstDateWithSlots(Func<DateOnly, bool> entryIsSelectable, DateOnly currentDate, int maxMonths = 36)
		{
			if(maxMonths <= 0) return default;
			if(!IsValidMonth(entryIsSelectable, currentDate)) return GetFirstDateWithSlots(entryIsSelectable, currentDate.AddMonths(1), maxMonths - 1);
			return currentDate;
		}

		/// <summary>
		/// Checks every day of the month from its 1st, including days before the given date.
		/// </summary>
		private static bool IsValidMonth(Func<DateOnly, bool> entryIsSelectable, DateOnly date)
		{
			var firstDateOfMonth = new DateOnly(date.Year, date.Month, 1);
			var firstDateOfNextMonth = firstDateOfMonth.AddMonths(1);
			for(var currentDate = firstDateOfMonth; currentDate < firstDateOfNextMonth; currentDate = currentDate.AddDays(1)) if(entryIsSelectable(currentDate)) return true;
			return false;
		}

		private IEnumerable<SlotEntry> GetEnabledTandemSlots(DateOnly date, int quantity, Func<SlotEntry, int> getQuantityUsedLocally)
		{
			// Past dates have no slots; others come from the projection for the single location,
			// given quantity and local usage.
			if(date < Time.Today) return Enumerable.Empty<SlotEntry>();
			return Projection<LocationProjection>.Instance.GetSlots(Locations.SingleLocationIDOrDefault, date, quantity, getQuantityUsedLocally);
		}

		/// <summary>
		/// Tandem dates need a slot and valid location products on that date; TwoForOne uses the
		/// product check; other shop types log an error and return a predicate that is always
		/// false.
		/// </summary>
		private Func<DateOnly, bool> EntryIsSelectable(int quantity) => Type switch
		{
			ShopType.Tandem => date => GetEnabledTandemSlots(date, quantity, ts => Tickets.Count(t => t.Date == date && t.Time == ts.StartTime)).Any() && Locations.SingleLocationIDOrDefault.HasValidTandemProducts(date, TicketType),
			ShopType.TwoForOne => date => IsSelectableForMultipleProduct(date, quantity),
			_ => Log.Error<Func<DateOnly, bool>>($"{Type} not implemented", _ => false),
		};

		/// <summary>
		/// Needs a free slot and a matching product whose restrictions all hold on that date under
		/// the location's holiday calendar; a product without restrictions passes.
		/// </summary>
		private bool IsSelectableForMultipleProduct(DateOnly date, int quantity)
		{
			if(!GetEnabledTandemSlots(date, quantity, ts => Tickets.Count(t => t.Date == date && t.Time == ts.StartTime)).Any()) return false;
			var product = GetMultipleProductByIdentity();
			var holidayCalendar = Projection<BC.Billing.HolidayCalendar.HolidayCalendarProjection>.Instance[Locations.SingleLocationOrDefault?.Info.HolidayCalendarID ?? default];
			return product is not null && (product.Restrictions?.All(r => r.IsValid(date, holidayCalendar)) ?? true);
		}

		/// <summary>
		/// Comma-separated product identities; a date is selectable only when some course that day
		/// has space and the location's default products include a valid jump product with a
		/// matching identity whose restrictions hold or are absent.
		/// </summary>
		private Func<DateOnly, bool> CourseIsSelectable(int quantity)
		{
			string[] productIdentities = GetArg("product")?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? [];
			var today = Time.Today;

			return date => productIdentities.Any() &&
				Projection<CourseProjection>.Instance[date].Any(a => a?.HasSpace(quantity) ?? false) &&
				Projection<LocationProjection>.Instance[Locations.SingleLocationIDOrDefault]?.Info.DefaultProducts?.Any(
					id =>
						Projection<ProductCatalogProjection>.Instance[id] is { } p &&
						p.IsValid(date, out _) &&
						p.Product is var product &&
						product is AffJumpProduct jump &&
						productIdentities.Any(identity => identity.Equals(jump.ProductIdentity, StringComparison.OrdinalIgnoreCase)) &&
						jump.Restrictions?.All(r => r.IsValid(date)) != false) == true;
		}

		private decimal ShippingFee => Projection<ConfigProjection>.Instance.UiFrontendConfig.MiscellaneousSettings.ShippingFee;

		/// <summary>
		/// Hidden when no shipping fee is configured or the payment section is hidden.
		/// </summary>
		public virtual VNode? RenderShipment()
		{
			if(ShippingFee == default || !ShowPaymentRender)
				return null;

			return DOM.Div(CartStyles.EvtaroSelectionContainer & MarkerStyle,
				// Divider
						DOM.Div(CartStyles.Line),
						DOM.Row(CartStyles.EvtaroSelectionRow,
							DOM.Col(CartStyles.EvtaroPaymentSelectionText, DOM.Text(Translation.ShippingType)),
							DOM.Col(CartStyles.EvtaroPaymentSelectionMethods, DOM.Fragment(Enum.GetValues<ShippingMethod>().Select(shippingMethod =>
							{
								// Only the Shipping method carries the fee; a fee of 4.90 appends
								// "(+4.90)" in currency format, and the plus sign is added only
								// for positive fees.
								decimal fee = default;
								if(shippingMethod == ShippingMethod.Shipping) fee = ShippingFee;
								string method = shippingMethod.T();
								if(fee != default) method = $"{method} ({(fee > 0 ? "+" : null)}{fee.ToCurrencyString()})";
								return DOM.CheckBox(
								method,
								() => ShippingMethodField.Value == shippingMethod,
									_ => ShippingMethodField.Value = shippingMethod);

							})))));
		}

		/// <summary>
		/// Success, open and registered show a thank-you without an Ok button; failure shows a
		/// retry with the original type plus one button per handling type unless there is exactly
		/// one; other states render nothing.
		/// </summary>
		public static VNode? RenderCallback(AggregateID<Order> orderID, PaymentState paymentState, EnginePaymentHandlingType originalType, EnginePaymentHandlingType[] paymentHandlingTypes, ContactInfo contact, decimal amount) => paymentState switch
		{
			PaymentState.Succeeded or PaymentState.Open or PaymentState.Registered => RenderThankYou(contact.EMail, null, MainApp.Webshop.Controller.CustomFrontends.CartStyles.ButtonBackground & MarkerStyle),
			PaymentState.Failed => DOM.Div(
										DOM.Text(Translation.ThePaymentHasFailed, MainApp.Webshop.Controller.CustomFrontends.CartStyles.PaymentFailedText),
										RenderStartPaymentButton(orderID, originalType, contact, amount, MainApp.Webshop.Controller.CustomFrontends.CartStyles.ButtonBackground & MarkerStyle, Translation.RestartPayment),
										paymentHandlingTypes.Length == 1 ? null : DOM.Fragment(paymentHandlingTypes.Select(type => RenderStartPaymentButton(orderID, type, contact, amount, MainApp.Webshop.Controller.CustomFrontends.CartStyles.ButtonBackground & MarkerStyle)))
									),
			_ => null
		};

		private static VNode RenderStartPaymentButton(AggregateID<Order> orderID, EnginePaymentHandlingType type, ContactInfo contact, decimal amount, Style? customButtonStyle = null, string? title = null)
		{
			decimal deposit = default;
			// Under one customer setting the amount becomes the needed deposits of tandem items
			// plus gross service fees, e.g. deposits 50 and 50 with a 5 fee give 105, and the
			// deposit is passed on.
			if(Application<MainApp.Application>.Instance.Customer == Customers.Telmerio)
			{
				var items = Projection<OrderProjection>.Instance[orderID]?.OrderItems.Select(entry => entry.OrderItem) ?? [];
				deposit = items.Sum(item => (item as BaseTandemOrderItem)?.NeededDepositAmount ?? 0);
				amount = deposit + items.OfType<ServiceFeeItem>().Sum(f => f.ValueInfo.Amount.GrossAmount);
			}
			// A new payment id is created on each render; a click sends RequestPayment and then
			// starts the payment with the latest invoice number, if any.
			var paymentID = AggregateID<BC.Billing.Payment.Payment>.Create();
			var paymentInfo = new BC.Billing.Payment.EnginePaymentInfo(orderID, amount, type, deposit, null, null, null, default);


			var command = new BC.Billing.Payment.Command.RequestPayment(paymentID, paymentInfo);
			CommandAction onclick = new(
				command, null, () =>
				StartPaymentHelper.StartPayment(paymentID, amount, contact, type, Projection<BC.Billing.Invoice.InvoiceProjection>.Instance[orderID]?.LatestEntry.Info.Number));
			return DOM.Div(CartStyles.CheckoutButton & customButtonStyle,
							() => onclick, title ?? Translation.StartPaymentButton(type.PaymentTranslation() ?? InternationalString.T("")));
		}

		protected virtual VNode? RenderContactForm()
		{
			// Shown only when the subclass enables the customer section, with its width capped.
			if(!ShowCustomerRender) return null;
			return DOM.Div(
				DOM.H4(Translation.BillingAddress, CartStyles.Text & MarkerStyle & CartStyles.Left),
				ContactOrAccount.Render()?.WithCustomStyle("max-width: 28rem;")
				);
		}

		protected virtual VNode? RenderButtons()
		{
			// Buttons need a non-empty cart and the customer section.
			if(!Tickets.Any() || !ShowCustomerRender) return null;
			var continueShoppingText = TicketType == VoucherType.Ticket ? Translation.ContinueShopping : Translation.AddAnotherVoucher;
			// Continue shopping is hidden under one customer setting; checkout runs Apply.
			return DOM.Fragment(
				Application<MainApp.Application>.Instance.Customer == Customers.TakeOff ? null : DOM.Text(continueShoppingText,
							CartStyles.ContinueShoppingButton,
							() =>
							{
								UIContext.ScrollTo(CartKey);
								HideSlotSelection = false;
								Quantity.Reset();
								// For vouchers, continuing immediately adds another selection with
								// the default date and time.
								if(TicketType == VoucherType.Voucher) Tickets.Add(GetSelection(default));
							}),
							DOM.Div(
								CartStyles.CheckoutButton & CartStyles.ButtonBackground & MarkerStyle,
								Apply,
								Translation.Checkout)
				);
		}

		/// <summary>
		/// Refresh only scrolls back to the cart.
		/// </summary>
		public override void Refresh() => UIContext.ScrollTo(CartKey);

		/// <summary>
		/// Resetting clears only the cart, not location, date or quantity.
		/// </summary>
		protected override void OnReset() => Tickets.Reset();

		public override IEnumerable<CartItemBase> GetCartItems() => Tickets;

		/// <summary>
		/// Tunnel switches locations to duration scheduling, MoneyVoucher uses its own layout, and
		/// TwoForOne needs a matching product argument.
		/// </summary>
		public enum ShopType
		{
			Tandem,
			Tunnel,
			MoneyVoucher,
			TwoForOne,
			TallaLor
		}
	}
}
