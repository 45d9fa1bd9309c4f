using ACL.Sys;
using BC.Billing.Order;
using BC.Config;
using BC.OrderItems;

namespace BC.Webshop.Config
{
	/// <summary>How the booking screen lists the orders it finds.</summary>
	public enum UiSearchResultType { WrappingRow, SingleColumnExpanded, Col2Row8 }

	/// <summary>The kinds of days the booking calendars colour.</summary>
	public enum DayType { Workday, Weekend, Holiday, Closed }

	/// <summary>The kinds of order items the booking screen colours.</summary>
	public enum OrderItemType { Ticket, Jump, Voucher, AFF, MoneyVoucher, FunTunnel, ProTunnel }

	/// <summary>The values of an order item that the booking screen can show.</summary>
	public enum PropertyType { Contact, Payment, Amount, Altitude, Appointment, Location, Code, Expiry, Redemption, Purchase, Comment, DiscountVoucher, PaymentMethods, PDF }

	public record DayColor(DayType Type, string Color);
	public record PointOfSaleColor(PointOfSale Type, string Color);
	public record OrderItemColor(OrderItemType Type, string Color);

	/// <summary>Whether a value of an order item shows in the search results and in the item's card.</summary>
	public record OrderItemProperty(PropertyType PropertyType, bool ShowInSearchResult, bool ShowInOrderItemForm);

	/// <summary>The item's PDF (ticket or voucher): besides where it shows, whether its "send as PDF" box is hidden and ticked at first.</summary>
	public record PdfProperty(PropertyType PropertyType, bool ShowInSearchResult, bool ShowInOrderItemForm, bool HideCheckbox, bool CheckBoxInitialState)
		: OrderItemProperty(PropertyType, ShowInSearchResult, ShowInOrderItemForm)
	{
		public bool HideCheckBox => HideCheckbox;
	}

	/// <summary>Where an order item's value is shown: in the item's card (the order's overview) or in the search results.</summary>
	public enum DisplayOption { Overview, SearchResult }

	public record OrderItemPropertyInfo(Dictionary<PropertyType, OrderItemProperty> OrderItemProperties)
	{
		/// <summary>Every value shown everywhere; the PDF box shown and ticked.</summary>
		public static OrderItemPropertyInfo Default => new(Enum.GetValues<PropertyType>().ToDictionary(t => t,
			t => t == PropertyType.PDF ? new PdfProperty(t, true, true, false, true) : new OrderItemProperty(t, true, true)));

		/// <summary>Whether the value <paramref name="type"/> shows where <paramref name="option"/> says (a value not configured shows).</summary>
		public bool ShowValue(PropertyType type, DisplayOption option) => OrderItemProperties?.GetValueOrDefault(type) is not { } property
			|| (option == DisplayOption.Overview ? property.ShowInOrderItemForm : property.ShowInSearchResult);
	}

	/// <summary>The booking screen's look (the webshop config's UI-Backend tab): search results, colours, which item values show.</summary>
	public record UiConfigInfo(UiSearchResultType UiSearchResultType, bool HideSidebarSubMenuIcons, bool HideOrderItemEditInitially, string DepositColor,
		DayOfWeek FirstDayInWeek, DayColor[] DayColors, PointOfSaleColor[] PointOfSaleColors, OrderItemColor[] OrderItemColors, string OtherOrderItemColor,
		OrderItemPropertyInfo OrderItemPropertyInfo) : IConfigInfo
	{
		const string White = "#ffffff";

		public static UiConfigInfo Default { get; } = new(UiSearchResultType.WrappingRow, false, false, "#ffe0b2", DayOfWeek.Monday,
			[new(DayType.Weekend, "#e3f2fd"), new(DayType.Holiday, "#fff9c4"), new(DayType.Closed, "#eeeeee")], [],
			[new(OrderItemType.Voucher, "#e8f5e9"), new(OrderItemType.MoneyVoucher, "#f1f8e9"), new(OrderItemType.AFF, "#ede7f6")], White,
			OrderItemPropertyInfo.Default);

		public string GetDayColor(DayType type) => DayColors?.FirstOrDefault(c => c.Type == type)?.Color ?? White;

		/// <summary>The colour of a day at these locations: holiday in one of their calendars, closed when none of them has slots, else weekend or workday.</summary>
		public string GetDayColor(IEnumerable<ACL.ES.AggregateID<global::BC.Location.Location>> locationIDs, DateOnly date) => GetDayColor(GetDayType(locationIDs.ToArray(), date));

		public string GetDayColor(IEnumerable<global::BC.Location.TandemLocationEntry> locations, DateOnly date) => GetDayColor(locations.Select(l => l.LocationID), date);

		static DayType GetDayType(ACL.ES.AggregateID<global::BC.Location.Location>[] locationIDs, DateOnly date)
		{
			var locations = global::BC.Location.LocationProjection.Instance;
			var holidays = global::BC.Billing.HolidayCalendar.HolidayCalendarProjection.Instance;
			if (locationIDs.Any(id => locations[id]?.Info.HolidayCalendarID is { } calendarID && calendarID != default
					&& holidays.GetHolidays(calendarID, date.Year).Any(h => h.Info.Date == date)))
				return DayType.Holiday;
			if (locationIDs.Length > 0 && !locationIDs.Any(id => locations.GetDay(id, date)?.PlannedTimeSlots.Any() == true))
				return DayType.Closed;
			return date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday ? DayType.Weekend : DayType.Workday;
		}
		public string GetPointOfSaleColor(PointOfSale pointOfSale) => PointOfSaleColors?.FirstOrDefault(c => c.Type == pointOfSale)?.Color ?? White;
		public string GetOrderItemColor(OrderItemType type) => OrderItemColors?.FirstOrDefault(c => c.Type == type)?.Color ?? OtherOrderItemColor ?? White;

		/// <summary>The colour of an item's kind; the colour of other items for a kind without one of its own.</summary>
		public string GetOrderItemColor(OrderItem item) => item switch
		{
			IServiceVoucherOrderItem => GetOrderItemColor(OrderItemType.Voucher),
			MoneyVoucherOrderItem => GetOrderItemColor(OrderItemType.MoneyVoucher),
			IAffOrderItem => GetOrderItemColor(OrderItemType.AFF),
			BaseTandemOrderItem => GetOrderItemColor(OrderItemType.Jump),
			_ => OtherOrderItemColor ?? White
		};
	}

	/// <summary>The names of the search result layouts, short for the picker and long to explain the choice.</summary>
	public static class UiSearchResultTypeTranslation
	{
		public static string T(UiSearchResultType type) => type switch
		{
			UiSearchResultType.SingleColumnExpanded => InternationalString.T("One column", "Eine Spalte"),
			UiSearchResultType.Col2Row8 => InternationalString.T("Two columns", "Zwei Spalten"),
			_ => InternationalString.T("Wrapping rows", "Umbrechende Zeilen")
		};

		public static string TLong(UiSearchResultType type) => type switch
		{
			UiSearchResultType.SingleColumnExpanded => InternationalString.T("Each order in one row of its own, with all its items", "Jede Bestellung in einer eigenen Zeile, mit allen Positionen"),
			UiSearchResultType.Col2Row8 => InternationalString.T("Two columns of up to eight orders each", "Zwei Spalten mit je bis zu acht Bestellungen"),
			_ => InternationalString.T("The orders side by side, wrapped at the screen's edge", "Die Bestellungen nebeneinander, am Bildschirmrand umbrochen")
		};
	}
}

namespace BC.Webshop.Config
{
	/// <summary>The names of the enums that the config screens list (further overloads may join this partial class).</summary>
	public static partial class EnumTranslations
	{
		public static string T(DayType type) => type switch
		{
			DayType.Weekend => InternationalString.T("Weekend", "Wochenende"),
			DayType.Holiday => InternationalString.T("Holiday", "Feiertag"),
			DayType.Closed => InternationalString.T("Closed", "Geschlossen"),
			_ => InternationalString.T("Workday", "Werktag")
		};

		public static string T(PointOfSale pointOfSale) => pointOfSale switch
		{
			PointOfSale.Backend => InternationalString.T("Backend", "Backend"),
			PointOfSale.Webshop => InternationalString.T("Webshop", "Webshop"),
			PointOfSale.FrontendWebshop => InternationalString.T("Frontend webshop", "Frontend-Webshop"),
			PointOfSale.BookingPage => InternationalString.T("Booking page", "Buchungsseite"),
			PointOfSale.WebshopSelfScheduling => InternationalString.T("Self-scheduling", "Selbstplanung"),
			PointOfSale.BusinessInvoice => InternationalString.T("Business invoice", "Geschäftsrechnung"),
			PointOfSale.Manifest => InternationalString.T("Manifest", "Manifest"),
			PointOfSale.Kiosk => InternationalString.T("Kiosk", "Kiosk"),
			PointOfSale.External => InternationalString.T("External system", "Externes System"),
			PointOfSale.Disaster => InternationalString.T("Disaster recovery", "Notfallwiederherstellung"),
			_ => InternationalString.T("Unknown", "Unbekannt")
		};

		public static string T(OrderItemType type) => type switch
		{
			OrderItemType.Ticket => InternationalString.T("Ticket", "Ticket"),
			OrderItemType.Jump => InternationalString.T("Tandem jump", "Tandemsprung"),
			OrderItemType.Voucher => InternationalString.T("Voucher", "Gutschein"),
			OrderItemType.AFF => InternationalString.T("AFF", "AFF"),
			OrderItemType.MoneyVoucher => InternationalString.T("Money voucher", "Wertgutschein"),
			OrderItemType.FunTunnel => InternationalString.T("Tunnel (fun flyer)", "Tunnel (Fun-Flyer)"),
			_ => InternationalString.T("Tunnel (pro flyer)", "Tunnel (Pro-Flyer)")
		};
	}
}
