extern alias PaymentEngine;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Location;
using BC.Location.Command;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Webshop.Config;
using BC.Package.Package;
using BC.Package.Package.Command;
using BC.Package.PackageGroup;
using BC.Package.PackageGroup.Command;
using BC.Products;
using BC.Webshop;
using Newtonsoft.Json.Linq;

namespace MainApp.Tests;

// The customer shops of RootController, each as the program serves it for its customer (setting `customer`): the program is
// started on a free port in a fresh folder, and a customer's browser is played over HTTP (page, clicks and typing posted back).
public class ShopBookingTests
{
	/// <summary>The program started for <paramref name="customer"/>, with a drop zone that offers a tandem on a planned day.</summary>
	internal sealed class Shop : IDisposable
	{
		/// <summary>
		/// The working folder is saved here, before the constructor changes it, so Dispose can
		/// restore it.
		/// </summary>
		readonly string Folder = Directory.CreateTempSubdirectory("mainapp-shop").FullName, WorkingFolder = Environment.CurrentDirectory;
		readonly Application App;
		/// <summary>
		/// The language and data folder are saved for Dispose to restore.
		/// </summary>
		readonly Languages Language = Local.DefaultLanguage;
		readonly string DataFolder = StoreHelper.DataFolder;
		readonly HttpClient Http = new();
		public readonly string Url;
		public readonly DateOnly Day; // ten days after the program's today, once its start has read StartDay
		public readonly AggregateID<Location> LocationID = AggregateID<Location>.Create();
		public readonly AggregateID<Product> TandemID = AggregateID<Product>.Create();
		public readonly AggregateID<ProductCatalog> catalogID = AggregateID<ProductCatalog>.Create();
		public string Html = "", Session = "";
		public string? Goto;

		public Shop(string customer)
		{
			// The working folder and data folder are switched before the start, so the program
			// writes only into the temporary folder.
			Environment.CurrentDirectory = Folder;
			StoreHelper.DataFolder = Path.Combine(Folder, "data"); // the store of this start only
			// A free port for each start, so shops started one after another do not collide.
			App = new Application(["--port", Ui.FreePort().ToString(), "--customer", customer, "--RootUrl", "http://127.0.0.1/"]);
			Assert.True(App.Start());
			// Read after Start, so Day is counted from the program's today.
			Day = Time.Today.AddDays(10);
			Url = App.GetRunningWebServer().PrimaryListener.Url;
			var bus = ACL.UI.Manager.Application.Bus;
			var packageID = AggregateID<Package>.Create();
			bus.Send(new CreatePackage(packageID, new PackageInfo(LocalizableString.T("Video"), null, new PhotoVideoInfo(false, true), new PhotoVideoInfo(), "V")));
			// The video package at 99 that comes with the tandem: 249 + 99 = 348.
			bus.Send(new CreatePackageGroup(AggregateID<PackageGroup>.Create(), new PackageGroupInfo(LocalizableString.T("Standard"), [new PackagePrice(packageID, Price(99))])));
			bus.Send(new AddProductCatalog(catalogID, new ProductCatalogInfo("Shop", Time.Today, Time.Today.AddYears(2))));
			bus.Send(new AddProduct(catalogID, TandemID, new JumpProductInfo(new ProductInfo(LocalizableString.T("Tandem"), null, [], default, default, false),
				"tandem", [new AltitudePrice(new Altitude(4000), Price(249))], default, 0, [], [VoucherType.Ticket, VoucherType.Voucher], new ExpirationDates(), default, [])));
			var location = LocationID;
			bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ", DefaultProducts: [TandemID]), ScheduleType.Main));
			// A single 10:00 slot of capacity 2 on Day.
			bus.Send(new ScheduleDay(location, new DayPlanInfo(new LocalDateTime(Day, new TimeOnly(9, 0)), TimeSpan.FromHours(8), 1, TimeSpan.FromMinutes(30),
				[new TandemSlot(new TimeOnly(10, 0), default, null, false, false, 2)])));
		}

		internal static ProductPrice Price(decimal amount) => new(ProductPriceDefinition.Gross, default, amount, amount);

		public async Task Open(string query)
		{
			Html = await Http.GetStringAsync(Url + query);
			Goto = null;
			// The page's script carries the session id; every Post sends it so the server finds
			// this browser's page.
			Session = Regex.Match(Html, "const session = \"(\\w+)\"").Groups[1].Value;
		}

		/// <summary>Clicks the (last) enabled element whose first text is <paramref name="text"/>.</summary>
		public Task Click(string text)
		{
			// Group 1 holds the attributes before data-click, group 2 the handler id, group 3 the
			// first text after any nested opening tags. Elements marked Disabled are skipped, and
			// the last match wins.
			var button = Regex.Matches(Html, "<\\w+([^>]*?) data-click=\"(h\\d+)\"[^>]*>(?:<[^>]*>)*([^<]*)")
				.LastOrDefault(m => WebUtility.HtmlDecode(m.Groups[3].Value).Trim() == text && !m.Groups[1].Value.Contains("Disabled"));
			// On failure the message shows the page from its body on.
			Assert.True(button != null, $"no button {text} on: {Html[Math.Max(0, Html.IndexOf("<body"))..]}");
			return Post(button.Groups[2].Value, null);
		}

		/// <summary>Clicks <see cref="Day"/> in the shop's calendar, by the text the calendar shows for it ("8" or, as TakeOff's, "08").</summary>
		public Task ClickDay() => Click(Regex.Matches(Html, "CalendarDay[^>]*>(\\d+)<").Select(m => m.Groups[1].Value).LastOrDefault(day => int.Parse(day) == Day.Day) ?? Day.Day.ToString());

		/// <summary>Clicks the element that shows <paramref name="text"/> inside (the nearest clickable before it).</summary>
		public Task ClickOn(string text)
		{
			// The text is HTML-encoded the way the page writes it, and matched ordinally between
			// ">" and "<".
			var at = Html.IndexOf(">" + WebUtility.HtmlEncode(text) + "<", StringComparison.Ordinal);
			Assert.True(at >= 0, "no " + text);
			// The nearest data-click before the text is the element that contains it.
			return Post(Regex.Matches(Html[..at], "data-click=\"(h\\d+)\"").Last().Groups[1].Value, null);
		}

		/// <summary>Types <paramref name="text"/> into the first field after the label <paramref name="label"/>.</summary>
		public Task Type(string label, string text)
		{
			var at = Html.IndexOf(">" + WebUtility.HtmlEncode(label) + "<", StringComparison.Ordinal);
			Assert.True(at >= 0, "no field " + label);
			// The first data-change after the label is the field that belongs to it.
			return Post(Regex.Match(Html[at..], "data-change=\"(h\\d+)\"").Groups[1].Value, text);
		}

		/// <summary>Ticks the checkbox in front of <paramref name="label"/>.</summary>
		public Task Check(string label)
		{
			var at = Html.IndexOf(">" + WebUtility.HtmlEncode(label) + "<", StringComparison.Ordinal);
			Assert.True(at >= 0, "no checkbox " + label);
			// The checkbox comes before its label, so the last data-change before the label is
			// taken.
			return Post(Regex.Matches(Html[..at], "data-change=\"(h\\d+)\"").Last().Groups[1].Value, "true");
		}

		async Task Post(string id, string? value)
		{
			// Posts the event as JSON; clicks send a null value.
			var reply = await Http.PostAsync(Url + "event", new StringContent(new JObject { ["session"] = Session, ["id"] = id, ["value"] = value }.ToString()));
			var o = JObject.Parse(await reply.Content.ReadAsStringAsync());
			Html = (string)o["html"]!;
			// Goto is kept when a reply has none, so it survives later events; Open clears it.
			Goto = (string?)o["goto"] ?? Goto;
		}

		/// <summary>Pays by card online, accepts the terms, gives Anna Berg's contact with <paramref name="eMail"/> and goes to the checkout.</summary>
		public async Task CheckOut(string eMail)
		{
			await Check(Say("Credit card (online)", "Kreditkarte (online)"));
			await Check(Say("I have read and accept the terms and conditions", "Ich habe die AGB gelesen und akzeptiere sie"));
			await Type(Say("First name", "Vorname"), "Anna");
			await Type(Say("Last name", "Nachname"), "Berg");
			await Type(Say("E-mail", "E-Mail"), eMail);
			await Type(Say("Phone number", "Telefonnummer"), "+49 170 1234567");
			await Click(Say("Checkout", "Zur Kasse"));
		}

		/// <summary>A text as the shop shows it in the drop zone's language.</summary>
		public static string Say(string english, string german) => InternationalString.T(english, german).GetText(Local.DefaultLanguage);

		/// <summary>The payment whose pay page the checkout went to.</summary>
		public string PaymentID => Regex.Match(Goto!, "/payment/pay/(\\w+)$").Groups[1].Value;

		/// <summary>
		/// Tags are replaced by spaces, so the texts of neighbouring elements do not run together.
		/// </summary>
		public bool Shows(string text) => WebUtility.HtmlDecode(Regex.Replace(Html, "<[^>]*>", " ")).Contains(text);

		public void Dispose()
		{
			// The program is stopped before its folder is deleted, and the static settings are put
			// back after it.
			App.Stop();
			Http.Dispose();
			Environment.CurrentDirectory = WorkingFolder;
			Directory.Delete(Folder, true);
			_ = new Application(["--RootUrl", "http://localhost/"]); // the program object as the other tests find it: no customer
			Local.DefaultLanguage = Language;
			StoreHelper.DataFolder = DataFolder;
		}
	}

	[Fact]
	public async Task TakeOffBooking_TandemOnASlot_PaidOnline_ThankYouPage()
	{
		using var shop = new Shop("TakeOff");
		await shop.Open("?booking");
		await shop.ClickDay();
		await shop.Click("10:00");
		await shop.Type("Vorname des Empfängers", "Anna");
		await shop.Type("Nachname des Empfängers", "Berg");
		await shop.CheckOut("no mail");
		Assert.Null(shop.Goto); // refused: the e-mail address is wrong
		await shop.Type("E-Mail", "anna@example.org");
		await shop.Click("Zur Kasse");

		var idPayment = shop.PaymentID;
		var payment = PaymentProjection.Instance[idPayment]!;
		var order = OrderProjection.Instance[payment.PaymentInfo.OrderID]!;
		// 348 is the tandem's 249 plus the package's 99.
		Assert.Equal(("Anna", 348m, PaymentState.Registered), (order.Order.Contact.FirstName, payment.PaymentInfo.Amount, payment.State));
		// The booking takes one place of the slot's capacity of 2.
		Assert.Equal(1, LocationProjection.Instance[shop.LocationID]![shop.Day]![new TimeOnly(10, 0)]!.AvailableCapacity);

		PaymentEngine::Payment.Engine.ReportState(idPayment, PaymentEngine::Payment.TransactionInfo.States.Paid); // the provider's callback
		Assert.Equal(PaymentState.Succeeded, PaymentProjection.Instance[idPayment]!.State);
		await shop.Open("?idpayment=" + idPayment);
		Assert.True(shop.Shows(ConfigProjection.Instance.FrontEndTextConfig[FrontEndTextType.PaymentThankYou]));
	}

	[Fact]
	public async Task EvtaroVoucherBooking_BackFromTheProvider_ReturnPageOffersToPayAgain()
	{
		using var shop = new Shop("AlvaTro");
		await shop.Open("?voucherbooking");
		await shop.Click("Gutschein hinzufügen");
		await shop.CheckOut("anna@example.org");

		var idPayment = shop.PaymentID;
		var order = OrderProjection.Instance[PaymentProjection.Instance[idPayment]!.PaymentInfo.OrderID]!;
		Assert.IsType<BC.OrderItems.TandemVoucherOrderItem>(Assert.Single(order.OrderItems).OrderItem);
		await shop.Open("payment/back/" + idPayment); // the pay page's way back to the shop, no money collected
		Assert.Equal(PaymentState.Failed, PaymentProjection.Instance[idPayment]!.State);

		await shop.Open("?idpayment=" + idPayment);
		Assert.True(shop.Shows(Translation.ThePaymentHasFailed.GetText(Languages.D)));
		await shop.Click(Translation.RestartPayment.GetText(Languages.D));
		var again = shop.PaymentID;
		Assert.NotEqual(idPayment, again);
		Assert.Equal((order.OrderID, PaymentState.Registered), (PaymentProjection.Instance[again]!.PaymentInfo.OrderID, PaymentProjection.Instance[again]!.State));
	}

	[Fact]
	public async Task TakeOffMoneyVoucherBooking_ChosenValue_IsPaidOnline()
	{
		using var shop = new Shop("TakeOff");
		await shop.Open("?moneyvoucherbooking");
		await shop.Click("Gutschein hinzufügen");
		await shop.ClickOn("100.00 EUR");
		await shop.CheckOut("anna@example.org");

		var payment = PaymentProjection.Instance[shop.PaymentID]!;
		var item = Assert.Single(OrderProjection.Instance[payment.PaymentInfo.OrderID]!.OrderItems).OrderItem;
		Assert.Equal((100m, 100m), (((BC.Billing.Order.IValueOrderItem)item).ValueInfo.Amount.GrossAmount, payment.PaymentInfo.Amount));
	}

	[Fact]
	public async Task TakeOffBooking_TwoTandemsWithCameraOptions_AskForTheOptionsToo()
	{
		using var shop = new Shop("TakeOff");
		var bus = ACL.UI.Manager.Application.Bus;
		var vat = AggregateID<BC.Billing.TaxRate.TaxRate>.Create();
		bus.Send(new BC.Billing.TaxRate.Command.RegisterTaxRate(vat, new("VAT", [new("VAT", 0.19m)], 0.19m)));
		bus.Send(new DisablePackageGroup(PackageGroupProjection.Instance.WebshopDefault()!.PackageGroupID)); // the camera options in its place
		bus.Send(new CreatePackage(AggregateID<Package>.Create(), new PackageInfo(LocalizableString.T("Foto+Video"), null, new PhotoVideoInfo(true, true), new PhotoVideoInfo(), "F")));
		bus.Send(new CreatePackageGroup(AggregateID<PackageGroup>.Create(), new CameraOptionGroupInfo(LocalizableString.T("Kamera"),
			new CameraPriceInfo(new CameraPrice(ProductPrice.Zero, Shop.Price(79) with { TaxRateID = vat }, Shop.Price(139) with { TaxRateID = vat }), CameraPrice.Zero, ProductPrice.Zero))));
		await shop.Open("?booking");
		// Two tandems in one booking.
		await shop.Click("2");
		await shop.ClickDay();
		await shop.Click("10:00");
		await shop.Click("Foto + Video"); // the second tandem; the first keeps the hand camera's video
		Assert.True(shop.Shows("19.00%") && !shop.Shows("18.99%")); // the cart's tax rows: both options at their rate of 19 %
		Discount("TEN", new BC.Billing.Modification.RelativeAlteration(0.1m, default));
		await shop.Type("Rabatt oder Geldgutschein", "TEN");
		await shop.Click("Übernehmen");
		Assert.True(shop.Shows("11.35 EUR") && shop.Shows("19.98 EUR") && !shop.Shows("34.80 EUR")); // the tax of what each tandem costs (295.20, 349.20), not of its undiscounted options
		await shop.CheckOut("anna@example.org");
		// The two discounted tandems: 295.20 + 349.20 = 644.40.
		Assert.Equal(644.40m, PaymentProjection.Instance[shop.PaymentID]!.PaymentInfo.Amount);
	}

	[Fact]
	public async Task DaltaTraVoucherBooking_AddedVoucher_ShowsWithItsPrice()
	{
		using var shop = new Shop("DaltaTra");
		await shop.Open("?voucherbooking");
		await shop.Click("Add voucher");
		Assert.True(shop.Shows("348.00 EUR")); // the tandem of 249 with the package of 99
	}

	/// <summary>A discount code <paramref name="code"/> of <paramref name="alteration"/> on everything, as Setup › Discount opens it.</summary>
	static void Discount(string code, BC.Billing.Modification.Alteration alteration) =>
		ACL.UI.Manager.Application.Bus.Send(new BC.Billing.Modification.Command.OpenModification(AggregateID<BC.Billing.Modification.Modification>.Create(),
			BC.Billing.Modification.DiscountModificationInfo.Default with { Title = LocalizableString.T(code), Alteration = alteration, CouponInfo = new(code, default) }));

	[Fact]
	public async Task TakeOffBooking_DiscountFromLinkAndCode_ReadAsDiscounts()
	{
		using var shop = new Shop("TakeOff");
		Discount("TEN", new BC.Billing.Modification.RelativeAlteration(0.1m, default));
		Discount("EUR20", new BC.Billing.Modification.AbsoluteAlteration(20, default));
		// TEN comes from the link and EUR20 is typed as a code; the cart shows both.
		await shop.Open("?booking&discount=TEN");
		await shop.ClickDay();
		await shop.Click("10:00");
		await shop.Type("Rabatt oder Geldgutschein", "EUR20");
		await shop.Click("Übernehmen");
		Assert.True(shop.Shows("-10 %") && shop.Shows("-20.00 EUR"));
	}
}
