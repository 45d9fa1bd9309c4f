/*
 * Drives a back-office view of webshop orders, switching between a per-type booking calendar and a
 * searchable, paged order list with an order form or sidebar beside it. Top-bar actions change the
 * shared OrchestratorState, the search query, the list mode and the filter, and Render reads those
 * values to choose which view to build on each pass. The order list is computed lazily from the
 * order projection and drawn in batches of cards, whose colours and item lines come from the
 * static helpers at the end. A separate action turns today's scheduled order items into load-sheet
 * commands for the manifest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.OrderItems;
using BC.Package.Package;
using BC.Person;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Email;
using BC.Webshop.Shop;
using MainApp.Manifest.Helpers;
using ACL.NUI;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using CommandAction = ACL.MUI.CommandAction;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class Orchestrator
{
	#region ToggleMenu
	/// <summary>
	/// Builds the round T/E/C toggle buttons for the schedule types this customer is licensed for.
	/// </summary>
	private class ToggleMenuHelper
	{
		/// <summary>
		/// Holds the enabled types in the fixed order Tandem, Event, Course, keeping only those
		/// whose customer flag is set.
		/// </summary>
		private readonly ScheduleType[] AllowedTypes;

		public ToggleMenuHelper()
		{
			var types = new List<ScheduleType>();

			if (Application.Instance.IsTandemCustomer)
				types.Add(ScheduleType.Tandem);
			if (Application.Instance.IsEventCustomer)
				types.Add(ScheduleType.Event);
			if (Application.Instance.IsCourseCustomer)
				types.Add(ScheduleType.Course);

			AllowedTypes = types.ToArray();
		}

		/// <summary>
		/// Gives only the last enabled type the right-edge style. For example, a customer with only
		/// events and courses gets it on Course. A type that is not enabled gets index -1 and never
		/// reaches rendering.
		/// </summary>
		private Style GetStyle(ScheduleType type)
		{
			var index = Array.IndexOf(AllowedTypes, type);

			return index == AllowedTypes.Length - 1
				? OrderStyles.Right
				: null;
		}

		/// <summary>
		/// Returns null for types outside the three known ones and for types this customer does not
		/// have. The button is marked selected only in the default calendar view while its type is
		/// the active one.
		/// </summary>
		public VNode Render(ScheduleType type, OrchestratorState state, Action<ScheduleType> onClick)
		{
			var button = type switch
			{
				ScheduleType.Tandem => ("T", InternationalString.T("Tandem bookings", "Tandembuchungen")),
				ScheduleType.Event => ("E", InternationalString.T("Event bookings", "Eventbuchungen")),
				ScheduleType.Course => ("C", InternationalString.T("Course bookings", "Kursbuchungen")),
				_ => default(ValueTuple<string, InternationalString>?),
			};
			if (button == null) return null;

			var style = GetStyle(type);
			return !AllowedTypes.Contains(type) ? null :
				Div(OrderStyles.IconButton & style & (state.RenderState == RenderState.Default && state.Type == type ? MarkerStyles.Selected : null),
						() => onClick(type),
						Text(button.Value.Item1, NUI.Styles.FontBold)
					)
				.WithTooltip(button.Value.Item2)
				;
		}
	}
	#endregion

	/// <summary>
	/// Type filter tabs for the order list. None means no tab is active, and it is never drawn as a
	/// tab.
	/// </summary>
	private enum FilterMode
	{
		None = 0,
		Tandem = 1,
		Event = 2,
		Aff = 3,
		SportJump = 4,
	}

	/// <summary>
	/// Order list views offered in the filter dropdown. Changing the view through
	/// CurrentOrderListMode resets paging.
	/// </summary>
	private enum OrderListMode
	{
		ShowLastOrders = 0,
		ShowUnsentVouchers = 1,
		ShowTicketsWithoutDate = 2,
		ShowUnusedVouchers = 3,
		ShowUnpaidOrders = 4,
		ShowCanceled = 5,
		ShowTransferred = 6,
	}

	/// <summary>
	/// Grouping key for voucher lines. Vouchers with equal members are merged into one block with a
	/// count.
	/// </summary>
	private record VoucherSpecifics(
		AggregateID<BC.Billing.ProductCatalog.Product> ProductID,
		bool IsUsed,
		RecordMemberArray<AggregateID<Location>> AllowedLocations,
		AggregateID<BC.TransferSystem.TransferSystem> TransferredTo);

	/// <summary>
	/// Grouping key for ticket lines. Tickets are merged only when location, appointment, product,
	/// deposit, first location and transfer target all match.
	/// </summary>
	private record TicketSpecifics(
		AggregateID<Location> LocationID,
		LocalDateTime Appointment,
		AggregateID<BC.Billing.ProductCatalog.Product> ProductID,
		DateOnly LastAppointmentChange,
		decimal DepositAmount,
		AggregateID<Location> FirstAppointmentLocation,
		AggregateID<BC.TransferSystem.TransferSystem> TransferredTo);

	/// <summary>
	/// Page size of the result list. Col2Row8 splits each batch into two columns of ten.
	/// </summary>
	private const int OrdersPerBatch = 20;

	public OrchestratorState State { get; private set; } = new OrchestratorState(false);
	private readonly ToggleMenuHelper ToggleHelper = new();
	/// <summary>
	/// Current search text. Fewer than three characters means the list falls back to the list-mode
	/// and filter view.
	/// </summary>
	private SearchQuery Query = SearchQuery.Empty;
	private FilterMode Filter;
	/// <summary>
	/// Number of batches shown, starting at 1. Show more and Show less adjust it, and a list-mode
	/// change resets it.
	/// </summary>
	private int DisplayedOrderBatchCount = 1;
	private OrderListMode _CurrentOrderListMode;

	public VNode Render()
	{
		// An open sidebar forces the search view even outside Search mode, because the sidebar is
		// rendered only there.
		if (State.RenderState == RenderState.Search || State.CurrentOrderForm?.Sidebar != null)
			return RenderSearchView();

		return RenderBookings();
	}

	protected VNode RenderBookings()
	{
		// Types without a case here, such as tunnel or future tickets, render nothing in the
		// calendar area.
		return State.Type switch
		{
			#region ScheduleType.Tandem
			ScheduleType.Tandem        => TandemBooking.RenderTandemBookings(State),
			#endregion
			#region ScheduleType.Course
			ScheduleType.Course        => CourseBooking.RenderCourseBookings(State),
			#endregion
			#region ScheduleType.Event
			ScheduleType.Event         => EventBooking.RenderEventBookings(State),
			#endregion
			_                          => default(VNode),
		};
	}

	public VNode RenderTopBar()
	{
		// While rescheduling, the search box and the view toggles are hidden so the view cannot be
		// switched mid-move.
		return Div(
			Row(NUI.Styles.ItemsCenter,
				State.RenderState != RenderState.Rescheduling
					? Fragment(
							SearchInput(Translation.Search, Query.Query, SetQuery, OrderStyles.Searchbar).WithCustomStyle("margin-right: 1rem;").WithNotify(),
							State.HideWeekView
								? null
								: Fragment(
										Div(OrderStyles.IconButton & OrderStyles.Left & (State.RenderState == RenderState.Default ? null : MarkerStyles.Selected), () =>
											{
												// The list button highlights in every state except
												// Default.
												State.RenderState = RenderState.Search;
												ResetSidebar();
											},

											Icon("far fa-list-alt", NUI.Styles.TextXl, NUI.Styles.MAuto)
										).WithTooltip(InternationalString.T("List of orders", "Liste der Bestellungen")),

										ToggleHelper.Render(ScheduleType.Tandem, State, type =>
										{
											// Clearing the query calls SetQuery, which can switch
											// to Search mode, so the Default state must be set
											// after it.
											ResetSidebar();
											SetQuery(string.Empty);

											State.Type = type;
											State.RenderState = RenderState.Default;
										}),
										ToggleHelper.Render(ScheduleType.Event, State, type =>
										{
											ResetSidebar();
											SetQuery(string.Empty);

											State.Type = type;
											State.RenderState = RenderState.Default;
										}),
										ToggleHelper.Render(ScheduleType.Course, State, type =>
										{
											ResetSidebar();
											SetQuery(string.Empty);

											State.Type = type;
											State.RenderState = RenderState.Default;
										})
									)
						)
					: null,
				RenderHeader(),
				RenderNewOrderButton()),
			Row(NUI.Styles.ItemsBaseline, State.Locations.Render(), State.ShowOnlyErrors.Render(InternationalString.T("Show only errors", "Zeige nur Fehler")),

				!Projection<BC.Manifest.Config.ConfigProjection>.Instance.ProgramConfig.WebshopManifest.UseWebshopOrders
					? null
					: Button(InternationalString.T("Prepare todays manifest", "Heutiges Manifest vorbereiten"),
						ButtonType.Primary, SendToManifest, Projection<LoadSheetProjection>.Instance.GetLoadSheetCount(Time.Today) == 0
					)
			)
		);
	}

	public VNode RenderBottomBar()
	{
		// The legend applies only to the tandem calendar and is hidden in search mode.
		if (State.RenderState == RenderState.Search || State.Type != ScheduleType.Tandem)
			return null;

		return TandemBooking.RenderLegend();
	}

	private CommandAction SendToManifest()
	{
		// Materialized so the generator runs once. The grouping step then works on the same
		// ScheduleJump objects that go into the batch.
		var commands = GetManifestCommands().ToArray();

		return new CommandAction(new BatchCommand(better: true, [
			.. commands,
			.. CommandHelpers.GroupWebshopOrderTandems(commands.OfType<ScheduleJump>().ToArray())
		]));
	}

	/// <summary>
	/// Lazily yields the commands for today's manifest. With no aircraft in the projection it
	/// yields nothing.
	/// </summary>
	private IEnumerable<ICommand> GetManifestCommands()
	{
		var today = Time.Today;
		var plane = Projection<BC.Manifest.Aircraft.AircraftProjection>.Instance.FirstOrDefault();
		if (plane == null) yield break;

		// The pilot is the first person clocked in today who holds a tandem-master permit, or the
		// default value if there is none.
		var pilot = Projection<BC.PersonAttendance.PersonAttendanceProjection>.Instance.GetClockedIns(today)
			.Where(pid => Projection<BC.Permit.PermitProjection>.Instance[pid]?.HasPermit(BC.Permit.PermitType.Tandemmaster, false) ?? false)
			.FirstOrDefault();

		foreach (var location in Projection<LocationProjection>.Instance)
		{
			var day = location[today];
			if (day == null) continue;

			// Each planned slot gets its own fresh load-sheet ID and its own slot counter.
			foreach (var slot in day.PlannedTimeSlots)
			{
				var loadOpened  = false;
				var loadSheetID = AggregateID<BC.Manifest.LoadSheet.LoadSheet>.Create();
				var slotNumber  = 0;

				foreach (var itemID in slot.OrderItems)
				{
					var item = Projection<OrderProjection>.Instance[itemID];
					var cmd  = CommandHelpers.ScheduleJumpFromOrderItem(item, loadSheetID,
						slotNumber, out var usedSlots);

					// Items that produce no schedule command are skipped and do not advance the
					// slot counter.
					if (cmd == null) continue;

					// The sheet is opened just before the first command in the slot, so a slot
					// with no usable items produces no empty sheet.
					if (!loadOpened)
					{
						yield return new OpenLoadSheet(loadSheetID, new LoadSheetInfo(location.LocationID, null, plane.Info.Capacity, false, plane.Info.LoadsheetColumnCount, pilot, default, today, new AbsoluteStart(slot.StartTime), plane.Info.CycleTime, new AircraftIDLink(plane.AircraftID)));
						loadOpened = true;
					}

					yield return cmd;

					// The next item starts after the slots this one took. For example, two items
					// using 2 and 1 slots start at 0 and 2.
					slotNumber += usedSlots;
				}
			}
		}
	}

	private VNode RenderHeader()
	{
		var title = State.RenderState == RenderState.Search
			? Translation.Orders
			: State.Type switch
			{
				ScheduleType.Tandem => Translation.TandemBooking,
				ScheduleType.Airfield_Tunnel => Translation.TunnelBooking,
				ScheduleType.Course => Translation.CourseBooking,
				ScheduleType.Event => InternationalString.T("Event Booking", "Eventbuchung"),
				ScheduleType.Future => Tr.Tickets,
				_ => null,
			};

		// The calendar uses a week header with a reset action for Tandem and Event, and a month
		// header for every other type.
		if (State.RenderState != RenderState.Search)
		{
			return State.Type switch
			{
				ScheduleType.Tandem
					or ScheduleType.Event => HeaderController.Render(State.StartDate, HeaderRange.Week, title, State.EndDate, State.ResetView),
				_ => HeaderController.Render(State.CurrentMonth, HeaderRange.Month, title, null, null),
			};
		}

		// In search mode the header carries the list-mode dropdown and the type filter tabs. The
		// tunnel type gets no header at all.
		if (State.Type != ScheduleType.Airfield_Tunnel)
		{
			return Fragment(HeaderController.RenderTitle(title),
				RenderDisplayOptions(),
				RenderFilter()
			);
		}

		return null;
	}

	private string TranslateOrderListMode(OrderListMode mode) =>
		mode switch
		{
			OrderListMode.ShowLastOrders => Translation.LastOrders,
			OrderListMode.ShowUnsentVouchers => Translation.UnsentVouchers,
			OrderListMode.ShowTicketsWithoutDate => Translation.TicketsWithoutAppointment,
			OrderListMode.ShowUnusedVouchers => Translation.UnusedVouchers,
			OrderListMode.ShowUnpaidOrders => Translation.UnpaidOrders,
			OrderListMode.ShowCanceled => Translation.DeletedEntries,
			OrderListMode.ShowTransferred => Translation.TransferredEntries,
			_ => Log.MissingTranslation(),
		};

	private VNode RenderDisplayOptions()
	{
		// The unsent-vouchers view only makes sense for customers who print vouchers, so it is
		// hidden for everyone else.
		IEnumerable<OrderListMode> excluded = !Application.Instance.IsPrintingVoucherCustomer
			? [OrderListMode.ShowUnsentVouchers]
			: [];
		var allModes = Enum
			.GetValues<OrderListMode>()
			.Except(excluded);

		return Row(NUI.Styles.ItemsBaseline,
			H3($"{InternationalString.T("Filter", "Filter")}:"), DropdownPickerComponent<OrderListMode>.Use(TranslateOrderListMode(CurrentOrderListMode), allModes, mode => Text(TranslateOrderListMode(mode)), mode => CurrentOrderListMode = mode)
		);
	}

	private VNode RenderFilter()
	{
		return Row(BasicStyles.FlexWrap,
			Fragment(Enum
				.GetValues<FilterMode>()
				.Except(Tools.Yield(FilterMode.None))
				.Select(mode =>
					{
						// Clicking the active tab turns the filter off again, because the click
						// handler sets Filter back to None.
						var background = Filter == mode
							? MarkerStyles.Selected
							: null
							;

						return Div(OrderStyles.TabSelectionItem & background,
							() => Filter = Filter == mode ? FilterMode.None : mode,
							Text(TranslateFilterMode(mode))
						);
					}
				)
			)
		);
	}

	private string TranslateFilterMode(FilterMode mode) =>
		mode switch
		{
			FilterMode.Tandem => Translation.Tandem,
			FilterMode.Event => InternationalString.T("Event", "Event"),
			FilterMode.Aff => Tr.Aff,
			FilterMode.SportJump => Tr.SportJump,
			_ => Log.MissingTranslation(),
		};

	private VNode RenderNewOrderButton() => Div(OrderStyles.NewOrderButtonWrapper,
		Button(Translation.NewOrder, ButtonType.Primary, () => State.SetOrderForm(), true)
	);

	/// <summary>
	/// Any change to the query switches to Search mode. The sidebar closes only once the query
	/// reaches three characters, the length at which matching starts. A null query never closes it.
	/// </summary>
	private void SetQuery(string query)
	{
		if (query != Query.Query)
		{
			// Stores the string through its conversion to SearchQuery.
			Query = query;
			State.RenderState = RenderState.Search;

			if (query?.Length >= 3)
				ResetSidebar();
		}
	}

	private OrderListMode CurrentOrderListMode
	{
		get => _CurrentOrderListMode;
		set
		{
			// Resetting to one batch keeps a long paged list from carrying over into a different
			// view.
			_CurrentOrderListMode = value;
			DisplayedOrderBatchCount = 1;
		}
	}

	private bool ShowCanceled => CurrentOrderListMode == OrderListMode.ShowCanceled;

	private VNode RenderOrder(OrderEntry o)
	{
		// Orders from the booking page are left out of this list entirely.
		if (o.Order.PointOfSale == PointOfSale.BookingPage)
			return null;

		return Projection<ConfigProjection>.Instance.UiConfig.UiSearchResultType switch
		{
			UiSearchResultType.SingleColumnExpanded => RenderOrderSingleColumn(
				o,
				State.CurrentOrderForm?.OrderID == o.OrderID,
				SetOrder
			),
			_ => RenderOrderMultiColumn(o),
		};
	}

	public VNode RenderSearchView()
	{
		// When a sidebar is open it replaces the result list, and the order form or order history
		// stays on the right.
		var isSidebarActive = State.CurrentOrderForm?.Sidebar != null;
		return Fragment(
			Row(OrderStyles.OrchestratorOuterContainer,
				State.RenderState != RenderState.Rescheduling
					? isSidebarActive
						? Col(OrderStyles.OrderExtenstionsWrapper,
							Row(OrderStyles.OrderExtenstionsLeft,
								State.CurrentOrderForm?.Sidebar?.Render(),
								IconButton(IconButtonType.Close, ResetSidebar, OrderStyles.CloseSidebarButton)
							)
						)
						: Col(TandemStyles.SearchViewContainer,
							RenderResults(Translation.Orders, GetMatchingOrders(), RenderOrder)
						)
					: null,
				Col(SearchController.SearchStyles.OrderFormWrapper,
					State.CurrentOrderForm?.Render() ?? State.OrderHistory.Render()
				)
			)
		);
	}

	private void ResetSidebar()
	{
		if (State.CurrentOrderForm?.Sidebar != null)
			State.CurrentOrderForm.Sidebar = null;
	}

	/// <summary>
	/// Draws at most DisplayedOrderBatchCount × OrdersPerBatch results from a single enumerator, in
	/// the layout the UI config selects, and returns null when there is no result set.
	/// </summary>
	private VNode RenderResults<T>(string title, IEnumerable<T> results, Func<T, VNode> renderResult)
		where T : OrderEntry
	{
		if (results == null)
			return null;

		var resultType = Projection<ConfigProjection>.Instance.UiConfig.UiSearchResultType;
		VNode resultsVNode = null;
		var resultsEnumerator = results.GetEnumerator();
		// Each batch becomes one row of two columns with ten cards each. For example, two batches
		// and 25 orders fill row one with 10+10 and row two with 5, leaving the remaining cells
		// null.
		if (resultType == UiSearchResultType.Col2Row8)
		{
			var rowCount = DisplayedOrderBatchCount;
			const int colsPerRow = 2;
			const int rowsPerCol = OrdersPerBatch / colsPerRow;
			var content = new VNode[rowCount];
			for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
			{
				var row = new VNode[colsPerRow];
				for (var colIndex = 0; colIndex < colsPerRow; colIndex++)
				{
					var col = new VNode[rowsPerCol];
					for (var order = 0; order < rowsPerCol; order++)
					{
						if (!resultsEnumerator.MoveNext())
						{
							break;
						}

						col[order] = renderResult(resultsEnumerator.Current);
					}

					row[colIndex] = Col(col);
				}

				content[rowIndex] = Row(SearchController.SearchStyles.EvtaroSearchResultWrapper, row);
			}

			resultsVNode = Fragment(content);
		}

		if (resultType is UiSearchResultType.WrappingRow or UiSearchResultType.SingleColumnExpanded)
		{
			// A flat array of the allowed size, filled in order. Any slots after the last order
			// stay null.
			var numOrders = (DisplayedOrderBatchCount * OrdersPerBatch);

			var ordersToShow = 0;
			var content = new VNode[numOrders];

			while (ordersToShow < numOrders && resultsEnumerator.MoveNext())
				content[ordersToShow++] = renderResult(resultsEnumerator.Current);

			if (resultType == UiSearchResultType.WrappingRow)
				resultsVNode = WrappingRow(SearchController.SearchStyles.SearchResultWrapper, content);
			else if (resultType == UiSearchResultType.SingleColumnExpanded)
				resultsVNode = Col(SearchController.SearchStyles.SearchResultWrapper, content);
		}

		// Show more is offered only if one more order exists past what was drawn, which is checked
		// by advancing the enumerator once more. Show less appears from the second batch on.
		return Fragment(
			DOM.Text(title, SearchController.SearchStyles.SearchResultTitle),
			resultsVNode,
			Row(
				resultsEnumerator.MoveNext()
					? Button(Translation.ShowMore, ButtonType.Text, () => DisplayedOrderBatchCount++)
					: null,
				DisplayedOrderBatchCount >= 2
					? Button(Tr.ShowLess, ButtonType.Text, () => DisplayedOrderBatchCount--)
					: null
			)
		);
	}

	/// <summary>
	/// The list-mode view: orders that pass the list mode, the type filter, the cancel state and,
	/// if requested, the error-only check, newest first.
	/// </summary>
	private IEnumerable<OrderEntry> GetOrders()
	{
		return Projection<OrderProjection>.Instance
			.Where(e =>
				IsVisibleInListMode(e) &&
				IsVisibleInFilterMode(e) &&
				e.IsCanceled == ShowCanceled &&
				(!State.ShowOnlyErrors.Value || Projection<EmailProjection>.Instance[e.OrderID].Any(a => a.NeedsAttention))
			)
			.OrderByDescending(o => o.Submitted);

		// An order counts as unsent if any item needs shipping or its invoice entry has no printed
		// invoice. An order with no invoice entry passes only through the first condition.
		bool NeedsShipping(OrderEntry entry) => entry.OrderItems.Any(ShopExtensions.NeedsShipping) ||
		                                        Projection<InvoiceProjection>.Instance[entry.OrderID]?.Invoices.Any(a => a.IsPrinted) == false;

		bool HasUnusedVouchers(OrderEntry entry) => entry.OrderItems.Select(a => a.OrderItem).OfType<IServiceVoucherOrderItem>().Any(voucher => voucher.VoucherInfo.Redemption == default);

		// A ticket counts as having no date when it has no scheduled appointment, and only if its
		// latest location is among the selected locations.
		bool HasTicketsWithoutDate(OrderEntry entry) => entry.OrderItems.Select(a => a.OrderItem).OfType<TandemTicketOrderItem>().Any(tandem =>
			(Projection<LocationProjection>.Instance[tandem.OrderItemID]?.Info.Appointment ?? default) == default(LocalDateTime) &&
			State.Locations.IsSelected(Projection<LocationProjection>.Instance.GetMostRecentLocation(tandem.OrderItemID)));

		bool IsVisibleInListMode(OrderEntry entry) =>
			CurrentOrderListMode switch
			{
				OrderListMode.ShowLastOrders => true,
				OrderListMode.ShowUnsentVouchers => NeedsShipping(entry),
				OrderListMode.ShowTicketsWithoutDate => HasTicketsWithoutDate(entry),
				OrderListMode.ShowUnusedVouchers => HasUnusedVouchers(entry),
				OrderListMode.ShowUnpaidOrders => entry.UnpaidAmount > 0m,
				OrderListMode.ShowCanceled => entry.IsCanceled,
				OrderListMode.ShowTransferred => entry.OrderItems.Any(i => i.IsTransferred),
				_ => false,
			};

		bool IsVisibleInFilterMode(OrderEntry entry) =>
			Filter switch
			{
				FilterMode.None => true,
				FilterMode.Tandem => entry.OrderItems.Any(oe => oe.OrderItem is BaseTandemOrderItem),
				FilterMode.Event => entry.OrderItems.Any(oe => oe.OrderItem is SpecialEventOrderItem),
				FilterMode.Aff => entry.OrderItems.Any(oe => oe.OrderItem is IAffOrderItem),
				FilterMode.SportJump => entry.OrderItems.All(oe => oe.OrderItem is not SpecialEventOrderItem) &&
				                        entry.OrderItems.Any(oe => oe.OrderItem is SportJumpOrderItem),
				_ => false,
			};
	}

	private IEnumerable<OrderEntry> GetMatchingOrders()
	{
		// Short or missing queries show the list-mode view, and only in search mode outside the
		// tunnel type. Otherwise this returns null, so no list is drawn.
		if (Query == null || Query.Query.Length < 3)
		{
			return State.RenderState == RenderState.Search && State.Type != ScheduleType.Airfield_Tunnel
				? GetOrders()
				: null;
		}

		// A real query searches all orders regardless of list mode or type filter. It still
		// respects the canceled view.
		return Projection<OrderProjection>.Instance
			.Where(o => Query.Matches(o) && o.IsCanceled == ShowCanceled)
			.OrderByDescending(g => g.Submitted);
	}

	public void SetOrder(AggregateID<Order> orderID, AggregateID<OrderItem> orderItemID)
	{
		// Looks the order up by its ID and, failing that, through one of its items. Nothing
		// happens if neither is found.
		var order = Projection<OrderProjection>.Instance[orderID] ??
		            Projection<OrderProjection>.Instance[orderItemID]?.GetOrderEntry();

		if (order != null)
			SetOrder(order);
	}

	private void SetOrder(OrderEntry order)
	{
		// A null order closes the form. Otherwise the form opens at the time the order card
		// computes as its schedule time.
		if (order == null)
			State.CurrentOrderForm = null;
		else
		{
			var card = new SearchOrderCard(order);
			State.SetOrderForm(order, card.ScheduleTime);
		}
	}

	private VNode RenderOrderMultiColumn(OrderEntry order)
	{
		var card = new SearchOrderCard(order);

		var isSelected = State.CurrentOrderForm?.OrderID == order.OrderID
			? MarkerStyles.Selected
			: null;

		// Days since submission. For example, an order placed three days before today shows 3.
		var elapsedDays = Time.Today.DayNumber - DateOnly.FromDateTime(card.Submitted.Date).DayNumber;

		var payment = order.OrderID.PaymentTranslation();
		return Div(SearchController.SearchStyles.OrderCard & isSelected, () => SetOrder(order),
			Row(Styles.MinHeightRow,
				string.IsNullOrEmpty(card.FirstName) ? null : Text(card.FirstName, Styles.CardText),
				Text(card.LastName, Styles.CardText), Text(payment, Styles.CardTextFloatRight)
			),
			Row(
				Text(elapsedDays.ToString(), OrderStyles.ElapsedDay),
				Text(card.Submitted.ToString("g"), Styles.CardText),
				Row(Styles.FloatRight,
					order.UnpaidAmount > 0m
						? Text(order.UnpaidAmount.ToCurrencyString(), Styles.CardText & Styles.RedText)
						: null,
					order.TotalAmount.GrossAmount != order.UnpaidAmount
						? Text(order.TotalAmount.GrossAmount.ToCurrencyString(), Styles.CardText & Styles.TextAlignRight)
						: null
				)
			)
		);
	}

	private static VNode RenderVouchers(IEnumerable<TandemVoucherOrderItem> vouchers)
	{
		// A voucher is marked used when its projection entry already points to a resulting ticket.
		var groups = vouchers.GroupBy(v =>
		{
			var isReserved = Projection<OrderProjection>.Instance[v.OrderItemID] is ServiceVoucherOrderItemEntry entry &&
			                 entry.ResultingTicket != default;
			var locations =
				Projection<LocationProjection>.Instance.GetAllowedLocations(v.OrderItemID).ToArray();
			return new VoucherSpecifics(
				v.ProductID,
				isReserved,
				locations,
				Projection<OrderProjection>.Instance[v.OrderItemID]?.TransferredTo ?? default
			);
		});
		return Fragment(groups
			.Select(group =>
			{
				// If any voucher in the group needs a deposit, the block gets the deposit
				// gradient. Vouchers are never drawn striped here.
				var isDeposit = group.Any(a => a.NeededDepositAmount != 0);
				var color = Projection<ConfigProjection>.Instance.UiConfig.GetOrderItemColor(OrderItemType.Voucher);
				// Within a block, one line is drawn per camera package, showing the count of
				// vouchers with that package.
				var nested = group.GroupBy(
					a => a.TandemInfo.CameraPackage.PackageID);
				return Div(OrderStyles.TandemGroupingContainer,
						Fragment(nested
							.Select(grp => RenderTandemLine(grp.First(), grp.Count(), group.Key))
						),
						RenderTransferLine(group.Key.TransferredTo)
					).WithCustomStyle(GetColorString(color, false, isDeposit)
				);
			}));
	}

	private static VNode RenderTandemLine(TandemVoucherOrderItem voucher, int quantity, VoucherSpecifics specifics)
	{
		var text = voucher.Text.ToString();
		// Used vouchers are struck through.
		var style = specifics.IsUsed ? Styles.LineThrough : null;

		// For this customer, an item text that merely repeats the package name is replaced by the
		// product title, or emptied if there is none. This keeps the line from naming the package
		// twice. For example, text "Video" with package "Video" becomes "<title> Video".
		if (Application.Instance.Customer == Customers.AlvaTro)
		{
			if (string.Equals(text, voucher.TandemInfo.CameraPackage.PackageName, StringComparison.OrdinalIgnoreCase))
			{
				var product = Projection<ProductCatalogProjection>.Instance[voucher.ProductID]?.Product;
				text = product?.ProductInfo?.Title is { } title ? (string)title : "";
			}
		}

		// The package name is always appended, and Trim removes the leading space left when the
		// text is empty.
		text = $"{text} {voucher.TandemInfo.CameraPackage.PackageName}".Trim();

		return Row(BasicStyles.AlignItemsBaseline,
			Fragment(specifics.AllowedLocations
				.Select(id => id.RenderLocationPill())),
			Text($"{quantity}x {text}", style));
	}

	private static VNode RenderTandemLine(TandemTicketOrderItem ticket, int quantity)
	{
		// Same text rule as the voucher line, but with the ticket's most recent location shown as
		// a single pill.
		var text = ticket.Text.ToString();

		if (Application.Instance.Customer == Customers.AlvaTro)
		{
			if (string.Equals(text, ticket.TandemInfo.CameraPackage.PackageName, StringComparison.OrdinalIgnoreCase))
			{
				var product = Projection<ProductCatalogProjection>.Instance[ticket.ProductID]?.Product;
				text = product?.ProductInfo?.Title is { } title ? (string)title : "";
			}
		}

		text = $"{text} {ticket.TandemInfo.CameraPackage.PackageName}";

		return Row(BasicStyles.AlignItemsBaseline,
			Projection<LocationProjection>.Instance.GetMostRecentLocation(ticket.OrderItemID).RenderLocationPill(),
			Text($"{quantity}x {text}"));
	}

	/// <summary>
	/// Groups tickets so each block shares a date header. The last-change date enters the key only
	/// when it is shown, so hidden dates never split groups.
	/// </summary>
	public static VNode RenderTickets(IEnumerable<TandemTicketOrderItem> tickets, bool showLastAppointmentChange,
		bool showFirstAppointmentLocation)
	{
		var ticketGroups = tickets.GroupBy(t =>
		{
			var location = Projection<LocationProjection>.Instance.GetMostRecentLocation(t.OrderItemID);
			var scheduledOrderItem = Projection<LocationProjection>.Instance[t.OrderItemID];
			var lastAppointmentChange = showLastAppointmentChange && scheduledOrderItem is not null
				? scheduledOrderItem.LastChangeTimeStamp.ToTimeZoneDate(null)
				: default;
			var deposit = t.NeededDepositAmount;
			var firstAppointmentLocation = scheduledOrderItem?.FirstAppointmentLocation ?? default;
			return new TicketSpecifics(
				location,
				scheduledOrderItem?.Info.Appointment ?? default, t.ProductID,
				lastAppointmentChange, deposit, firstAppointmentLocation, Projection<OrderProjection>.Instance[t.OrderItemID]?.TransferredTo ?? default
			);
		});
		return Fragment(ticketGroups.Select(group =>
		{
			var isDeposit = group.Any(a => a.NeededDepositAmount != 0);
			// An unset appointment shows the "no appointment" text instead of a default date.
			var dateString = group.Key.Appointment != default(LocalDateTime) ? group.Key.Appointment.ToString("g") : (string)Translation.NoAppointment;
			var firstAppointmentLocation = Projection<LocationProjection>.Instance[group.Key.FirstAppointmentLocation]?.Info.Title;
			var nested = group.GroupBy(ticket => ticket.TandemInfo.CameraPackage.PackageID);
			var color = Projection<ConfigProjection>.Instance.UiConfig
				.GetOrderItemColor(OrderItemType.Ticket);
			// The block is striped when the group was transferred and uses the deposit gradient
			// when any ticket still needs a deposit.
			return Div(OrderStyles.TandemGroupingContainer,
					Text($"{Translation.ReservationDate}: {dateString}"),
					showLastAppointmentChange && group.Key.LastAppointmentChange != default ? Text($"{Translation.LastAppointmentChange}: {group.Key.LastAppointmentChange}") : null,
					Fragment(nested.Select(grp => RenderTandemLine(grp.First(), grp.Count()))),
					showFirstAppointmentLocation && !string.IsNullOrEmpty(firstAppointmentLocation) ? Text($"{InternationalString.T("Location (first appointment):", "Flugplatz (erster Termin):")} {firstAppointmentLocation}") : null,
					RenderTransferLine(group.Key.TransferredTo)
				).WithCustomStyle(GetColorString(color,
					group.Key.TransferredTo != default, isDeposit));
		}));
	}

	private static VNode RenderTransferLine(AggregateID<BC.TransferSystem.TransferSystem> transferredTo)
	{
		// Untransferred items get no line. Otherwise the line shows an arrow followed by the
		// target transfer system's name.
		if (transferredTo == default) return null;
		return Text("-> " + Projection<BC.TransferSystem.TransferSystemProjection>.Instance[transferredTo]?.Info.Name);
	}

	private static VNode RenderOtherItems(IEnumerable<OrderItem> otherItems)
	{
		// Shipping and service-fee items are left out, since they are not products to show on the
		// card.
		return Fragment(otherItems
			.Where(i => i is not ShippingOrderItem and not ServiceFeeItem)
			.Select(item =>
			{
				var entry = Projection<OrderProjection>.Instance[item.OrderItemID];
				var transferredTo = entry?.TransferredTo ?? default;
				var used = false;

				if (item is MoneyVoucherOrderItem voucher)
				{
					// A money voucher counts as used once its remaining value is zero or less. If
					// no voucher entry is found, the comparison is false and it stays unused.
					used =
						Projection<PaymentProjection>.Instance.GetVoucherEntry(voucher.VoucherInfo.Code.Code)?
							.RemainingValue <= 0;
				}

				var color = Projection<ConfigProjection>.Instance.UiConfig.GetOrderItemColor(item);

				var isRedeemed = false;

				// Redeemed service vouchers are struck through but keep their normal background.
				if (item is IServiceVoucherOrderItem serviceVoucher)
					isRedeemed = serviceVoucher.VoucherInfo.Redemption != default;

				// Transferred items are always drawn striped, like used ones.
				if (transferredTo != default) used = true;

				return Row(OrderStyles.TandemGroupingContainer,
						Text((string)item.Text ?? "Missing text", isRedeemed ? Styles.LineThrough : null),
						RenderTransferLine(transferredTo)
					)
					.WithCustomStyle(GetColorString(color, used, item is INeedDeposit { NeededDepositAmount: > 0 }));
			}));
	}

	private static VNode RenderComments(OrderEntry order, IEnumerable<OrderItemEntry> orderItems)
	{
		// Order-level comments come first, then the remarks of each shown item.
		var comments = Projection<OrderProjection>.Instance.GetOrderedCommentsByID(order.OrderID);

		var orderItemComments = orderItems.Select(entry => entry.OrderItem.Remarks);

		return Fragment(
			Fragment(comments.Select(comment => Text(comment.Message, EmailSmsController.EmailSmsStyles.Comment))),
			Fragment(
				orderItemComments.Select(comment => Text(comment, EmailSmsController.EmailSmsStyles.Comment))));
	}

	private static VNode RenderRemovedOrderItemEntries(OrderEntry order)
	{
		// Removed items appear only when the general config asks for them in search results, each
		// drawn with the striped warning background.
		if (!Projection<ConfigProjection>.Instance.GeneralConfig.IncludeRemovedOrderItemsInSearch)
			return null;

		return Fragment(order.RemovedOrderItemEntries.Select(entry => Div(OrderStyles.TandemGroupingContainer,
			Text(entry.OrderItemEntry.OrderItem.Text),
			Text(entry.OrderItemEntry.OrderItem.GetCode()),
			Text($"{Translation.DateOfRemoval}: {entry.DateOfRemoval}")
		).WithCustomStyle("background: repeating-linear-gradient(-45deg, #ff6580,#ff6580 35px, gray 5px, gray 40px); border: none;")));
	}

	/// <summary>
	/// Public so other views can reuse the card. orderItemsToShow restricts which items are listed,
	/// and a null value lists every item of the order.
	/// </summary>
	public static VNode RenderOrderSingleColumn(OrderEntry order, bool isSelected, Action<OrderEntry> onclick,
		IEnumerable<OrderItemEntry> orderItemsToShow = null, bool showLastAppointmentChange = false,
		bool showFirstAppointmentLocation = false)
	{
		var card = new SearchOrderCard(order);
		var background = isSelected
			? MarkerStyles.Selected
			: null;
		var payment = order.OrderID.PaymentTranslation();
		var orderItems = orderItemsToShow ?? card.OrderEntry.OrderItems;
		var today = Time.Today;

		var products = orderItems.Select(entry => entry.OrderItem);
		var tandemish = products.OfType<BaseTandemOrderItem>();
		// Everything that is not a tandem item goes through the generic item renderer.
		var other = products.Except(tandemish);
		var vouchers = tandemish.OfType<TandemVoucherOrderItem>();
		var tickets = tandemish.OfType<TandemTicketOrderItem>();

		var color = GetOrderEntryColor(order);

		var expirationWarningPeriod = Projection<ConfigProjection>.Instance.GeneralConfig.ExpirationWarningPeriod;
		// The earliest expiry that falls inside the warning period, which includes dates already
		// past. With a 30-day period, expiries 10 days ahead and 5 days ago both count, and the
		// past one wins.
		var firstExpirationDate = tandemish.Select(t => t.GetExpiry()).Where(e => e != default && e.DayNumber - today.DayNumber < expirationWarningPeriod).OrderBy(e => e).FirstOrDefault();

		var errorEntries = Projection<EmailProjection>.Instance[order.OrderID].Any(e => e.NeedsAttention);

		// Canceled booking-page orders get the striped style, which replaces the colour
		// background.
		var canceledBookingPageStyle = order.Order.PointOfSale == PointOfSale.BookingPage && order.IsCanceled
			? "background: repeating-linear-gradient(-45deg, #ff6580,#ff6580 35px, gray 5px, gray 40px); border: none;"
			: null;

		return Row(SearchController.SearchStyles.OrderCardSingleColumn & background,
			() => onclick?.Invoke(order),
			Col(
				Row(BasicStyles.AlignItemsCenter,
					Text(card.FullName, Styles.CardText),
					order.OrderID.RenderTagSelection(true)
				),
				RenderTickets(tickets, showLastAppointmentChange, showFirstAppointmentLocation),
				RenderVouchers(vouchers),
				RenderOtherItems(other),
				RenderRemovedOrderItemEntries(order),
				firstExpirationDate == default ? null : Text($"{Translation.FirstExpirationDate}: {firstExpirationDate.ToShortDateString()}", Styles.CardText & Styles.RedText),
				Text($"{Translation.PurchaseDate}: {card.OrderEntry.Submitted:g}", Styles.CardText),
				RenderComments(order, orderItems)
			),
			Col(Styles.FloatRight,
				Text(payment, Styles.CardTextAlignEnd),
				order.UnpaidAmount > 0m
					? Text(order.UnpaidAmount.ToCurrencyString(),
						Styles.CardTextAlignEnd & Styles.RedText)
					: null,
				order.TotalAmount.GrossAmount != order.UnpaidAmount
					? Text(order.TotalAmount.GrossAmount.ToCurrencyString(), Styles.CardTextAlignEnd)
					: null
			),
			errorEntries ? Icon("fas fa-exclamation", NUI.Styles.Text4Xl & NUI.Styles.TextRed500) : null
		).WithCustomStyle(canceledBookingPageStyle ?? $"background-color: {color};");
	}

	/// <summary>
	/// Uses the point-of-sale colour, but orders without any invoice entry take the
	/// reservation-package colour instead.
	/// </summary>
	private static string GetOrderEntryColor(OrderEntry order)
	{
		var uiConfigInfo = Projection<ConfigProjection>.Instance.UiConfig;
		var color = uiConfigInfo.GetPointOfSaleColor(order.Order.PointOfSale);

		if (Projection<InvoiceProjection>.Instance[order.OrderID]?.LatestEntry == null)
			color = uiConfigInfo.GetPointOfSaleColor(PointOfSale.Reservation_Package);

		return color;
	}

	/// <summary>
	/// Without a deposit the background is plain. With one, a radial gradient runs from the item
	/// colour to the configured deposit colour, and the striped variant adds a repeating stripe
	/// declaration after it.
	/// </summary>
	public static string GetColorString(string color, bool useStripedStyle, bool needsDeposit)
	{
		var depositColor = Projection<ConfigProjection>.Instance.UiConfig.DepositColor;
		var gradient = !needsDeposit ? $"background: {color};" : $"background: radial-gradient(circle, {color} 0%, {depositColor} 100%);";
		return useStripedStyle ? $"{gradient} background: repeating-linear-gradient(-45deg, {color},{color} 35px, gray 5px, gray 40px)" : gradient + " background-color: " + color;
	}
}
