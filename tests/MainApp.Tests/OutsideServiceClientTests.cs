/*
 * Tests each outside-service client against Serve, a local HttpListener that queues every request
 * it gets and answers through a callback, so a test can check both the parsed result and the exact
 * request sent. One test starts the whole Application with WooCommerce settings and checks that
 * the shop's orders are imported and that a second import adds no events. Another test checks
 * phone number parsing under different default languages. Tests that change static state
 * (StoreHelper.DataFolder, Local.DefaultLanguage, the Application object) save it first and
 * restore it in finally.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ACL.ES;
using ACL.ES.Converters;
using ACL.Sys;
using BC;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Billing.TaxRate;
using BC.Location;
using BC.OrderItems;
using BC.Package.Package;
using BC.Package.Package.Command;
using BC.Package.PackageGroup;
using BC.Package.PackageGroup.Command;
using BC.Products;
using BC.Webshop.Config;
using GarreMex.SpacelandClock;
using GarreMex.Waiver.Api;
using GarreMex.WooCommerceApi;
using GarreMex.WooCommerceApi.Model;
using Newtonsoft.Json.Linq;

namespace MainApp.Tests;

/// <summary>The clients of the outside services, each against a small HTTP server on 127.0.0.1 that the test runs.</summary>
public class OutsideServiceClientTests
{
	[Fact]
	public async Task Waiver_EntriesFetchedAndParsed()
	{
		// A fresh ID lets the test check that the ID round-trips through AggregateIDConverter.
		var id = Guid.NewGuid();
		var json = $$"""
			[{ "ID": "{{id}}", "WaiverType": "AffTandem", "Created": "2026-12-01T09:00:00+01:00", "Status": "Valid",
			   "Printed": false, "Signed": "2026-12-01T09:05:00+01:00", "Deleted": false, "ReservationDate": "2026-12-12",
			   "FirstName": "Anna", "LastName": "Berg", "Weight": { "Value": 68.5, "Unit": "kg" }, "Height": { "Value": 172, "Unit": "cm" },
			   "Gender": "Female", "DateOfBirth": "1990-04-03", "City": "Wien", "EMail": "anna@example.org", "HomePhoneNumber": "+431234567",
			   "OutsideVideo": true, "OutsidePhoto": false, "HandcamVideo": false, "HandcamPhoto": true }]
			""";
		var requests = new ConcurrentQueue<Request>();
		// The answer ignores the request and always returns 200 with the JSON above.
		using var server = Serve(requests, _ => (200, json), out var url);

		var client = new WaiverApiClient<AggregateID<TaxRate>>(url, new AggregateIDConverter<TaxRate>());
		var waiver = Assert.Single(await client.GetDateRangeAsync(new DateOnly(2025, 12, 9), WaiverMode.Google));

		// The date goes out as yyyy-MM-dd and the mode by its enum name: 2025-12-09 and Google
		// give from=2025-12-09&mode=Google.
		Assert.Equal("/api/waivers?from=2025-12-09&mode=Google", Assert.Single(requests).PathAndQuery);
		Assert.Equal(new AggregateID<TaxRate>(id), waiver.ID);
		Assert.Equal((WaiverType.AffTandem, WaiverStatus.Valid, VTurnIt.Waiver.Api.Gender.Female), (waiver.WaiverType, waiver.Status, waiver.Gender));
		Assert.Equal(("Anna", "Berg", 68.5m, new DateOnly(1990, 4, 3), new DateOnly(2026, 12, 12)),
			(waiver.FirstName, waiver.LastName, waiver.Weight.Value, waiver.DateOfBirth, waiver.ReservationDate));
		// "09:05+01:00" is 08:05 UTC; DateTimeOffset equality compares instants, so the offset
		// itself is not checked.
		Assert.Equal(new DateTimeOffset(2026, 12, 1, 8, 5, 0, TimeSpan.Zero), waiver.Signed);
		Assert.True(waiver.OutsideVideo && waiver.HandcamPhoto && !waiver.OutsidePhoto);

		// A second server on its own port that answers 500; the client must turn that status into
		// an HttpRequestException.
		using var failing = Serve(requests, _ => (500, "down"), out var badUrl);
		await Assert.ThrowsAsync<HttpRequestException>(() => new WaiverApiClient<AggregateID<TaxRate>>(badUrl, new AggregateIDConverter<TaxRate>()).GetDateRangeAsync(default, WaiverMode.Google));
	}

	[Fact]
	public async Task Clock_AnnouncementReceivedWithTheSecret()
	{
		var requests = new ConcurrentQueue<Request>();
		// Answers 200 only when the secret header matches; the last assertion depends on the 403
		// for a wrong secret.
		using var server = Serve(requests, r => r.Headers[SpacelandClockClient.SecretHeader] == "s3cret" ? (200, "") : (403, ""), out var url);
		var start = new DateTime(2026, 12, 10, 14, 30, 0);
		var announcement = new LoadAnnouncement("SDL", start.AddMinutes(-12), 3, [new Load(3, 7, 2, start, "Caravan-N123")], 1796913000);

		await new SpacelandClockClient(url + "/clock", "s3cret").SendLoadAnnouncementAsync(announcement);

		var request = Assert.Single(requests);
		Assert.Equal(("POST", "/clock"), (request.Method, request.PathAndQuery));
		var body = JObject.Parse(request.Body);
		Assert.Equal(("SDL", 3, 1796913000L), ((string?)body["location"], (int)body["precedingLoads"]!, (long)body["nowUnix"]!));
		var load = (JObject)body["loads"]![0]!;
		// projectedStart is expected as local ISO text without an offset, the clock time of start
		// unchanged.
		Assert.Equal((3, 7, 2, "2026-12-10T14:30:00", "Caravan-N123"),
			((int)load["state"]!, (int)load["loadNr"]!, (int)load["remainingSlots"]!, load["projectedStart"]!.ToString(Newtonsoft.Json.Formatting.None).Trim('"'), (string?)load["planeName"]));

		// The server answers any path, so this fails only because of the secret header's 403.
		await Assert.ThrowsAsync<HttpRequestException>(() => new SpacelandClockClient(url, "wrong").SendLoadAnnouncementAsync(announcement));
	}

	[Fact]
	public async Task WooCommerce_PagesFetchedUntilAnEmptyPage()
	{
		// The "_reduced_stock" entry is skipped because its key starts with "_"; "Jumper Name"
		// matches "name" and "Video & Photos" matches "video".
		const string order = """
			{ "id": 4711, "status": "processing", "date_created": "2026-12-01T10:15:00", "discount_total": "5.00",
			  "billing": { "first_name": "Tom", "last_name": "Fox", "email": "tom@example.org", "phone": "555-1234", "address_1": "Main St 1", "postcode": "77001", "city": "Houston", "country": "US", "state": "TX" },
			  "line_items": [{ "id": 91, "name": "Tandem Skydive Donation", "quantity": 2, "subtotal": "398.00", "total": "393.00",
			                   "meta_data": [{ "id": 1, "key": "_reduced_stock", "value": "2" }, { "id": 2, "key": "Jumper Name", "value": "Tom Fox" }, { "id": 3, "key": "Video & Photos", "value": "No video/photos now (may add later)" }] }],
			  "fee_lines": [{ "id": 5, "name": "Service", "total": "-3.50" }] }
			""";
		var requests = new ConcurrentQueue<Request>();
		// A wrong Basic login gets 401, and order paths return the order on page=1 and [] after
		// that. Any other path counts as bookings: page=1 and page=2 each give one booking whose
		// id is the query's last character (the page digit), and page=3 gives [].
		using var server = Serve(requests, r => r.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("ck:cs")) ? (401, "")
			: r.PathAndQuery.StartsWith("/wp-json/wc/v3/orders") ? (200, r.PathAndQuery.Contains("&page=1") ? $"[{order}]" : "[]")
			: (200, r.PathAndQuery.Contains("&page=3") ? "[]" : $$"""[{ "id": {{r.PathAndQuery[^1]}}, "order_id": 4711, "order_item_id": 91, "date_created": 1796900000, "start": 1796913000 }]"""),
			out var url);
		var client = new WooCommerceApiClient(url + "/", "ck", "cs");
		var filter = new FilterProperties { After = new LocalDateTime(new DateOnly(2026, 11, 10), TimeOnly.MinValue), PerPage = 50 };

		var orders = new List<GarreMex.WooCommerceApi.Model.Order>();
		GarreMex.WooCommerceApi.Model.Order[] orderPage;
		var page = 0;
		// Both loops start at Page 0, and the path assertions below show it arrives as page=1, so
		// the query page is one above Page. Paging stops at the first empty page: two order
		// requests, then three booking requests, for booking ids 1 and 2.
		do orders.AddRange(orderPage = (await client.GetOrdersAsync(filter with { Page = page++ }))!); while (orderPage.Length > 0);
		var bookings = new List<Booking>();
		Booking[] bookingPage;
		page = 0;
		do bookings.AddRange(bookingPage = (await client.GetBookingsAsync(filter with { Page = page++ }))!); while (bookingPage.Length > 0);

		// Only the first two requests are orders, because the order loop ends before the booking
		// loop starts.
		Assert.Equal(new[] { "/wp-json/wc/v3/orders?after=2026-11-10T00%3A00%3A00&per_page=50&page=1", "/wp-json/wc/v3/orders?after=2026-11-10T00%3A00%3A00&per_page=50&page=2" },
			requests.Take(2).Select(r => r.PathAndQuery));
		var o = Assert.Single(orders);
		Assert.Equal((4711, OrderStatus.Paid, "Tom", "Houston", "5.00"), (o.ID, o.Status, o.Billing.FirstName, o.Billing.City, o.DiscountTotal));
		// CreatedAt is a zone-less local time, so converting at UTC keeps the clock time 10:15 and
		// only attaches offset zero.
		Assert.Equal(new DateTimeOffset(2026, 12, 1, 10, 15, 0, TimeSpan.Zero), o.CreatedAt.ToOffset(TimeZoneInfo.Utc));
		var item = Assert.Single(o.OrderItems);
		Assert.Equal((91, 2, "398.00", "Tom Fox", "No video/photos now (may add later)"), (item.ID, item.Quantity, item.Subtotal, item.MetaData.JumperName, item.MetaData.CamString));
		Assert.Equal(("Service", "-3.50"), (o.Fees[0].Name, o.Fees[0].Total));
		Assert.Equal(new[] { 1, 2 }, bookings.Select(b => b.ID));
		// Unix 1796913000 is 2026-12-10 14:30 UTC, read as local time without any shift.
		Assert.Equal((4711, 91, new LocalDateTime(new DateOnly(2026, 12, 10), new TimeOnly(14, 30))), (bookings[0].OrderID, bookings[0].OrderItemID, bookings[0].Start));

		// Wrong credentials get 401 whatever the path, which the client must raise as
		// HttpRequestException.
		await Assert.ThrowsAsync<HttpRequestException>(() => new WooCommerceApiClient(url, "ck", "wrong").GetOrdersAsync(filter));
	}

	[Fact]
	public void WooCommerceImport_TheRunningProgramStoresTheShopsOrdersOnce()
	{
		// Order 501 is paid ("processing"), with a 20.00 discount that takes the 398.00 subtotal
		// to 378.00; order 502 is pending and is for a gift certificate.
		const string orders = """
			[{ "id": 501, "status": "processing", "date_created": "2026-12-01T10:15:00", "discount_total": "20.00", "billing": { "first_name": "Tom", "last_name": "Fox", "email": "tom@example.org" },
			   "line_items": [{ "id": 91, "name": "First Jump: Tandem Skydive Bookings", "quantity": 1, "subtotal": "398.00", "total": "378.00",
			                    "meta_data": [{ "key": "Jumper Name", "value": "Tim Fox" }, { "key": "Video", "value": "PRO video by videographer: $179+tax" }] }] },
			 { "id": 502, "status": "pending", "date_created": "2026-12-02T09:00:00", "billing": { "first_name": "Ann", "last_name": "Lee" },
			   "line_items": [{ "id": 92, "name": "First Tandem Skydive Gift Certificate - No video/photos", "quantity": 1, "subtotal": "249.00", "total": "249.00" }] }]
			""";
		using var store = new TestStore();
		// Two camera packages in one group, "None" at 0 and "Pro" at 179; the paid ticket's video
		// option is expected to end up as "Pro".
		var (none, pro) = (AggregateID<Package>.Create(), AggregateID<Package>.Create());
		store.Bus.Send(new CreatePackage(none, new PackageInfo(LocalizableString.T("None"), null, new PhotoVideoInfo(), new PhotoVideoInfo(), "N")));
		store.Bus.Send(new CreatePackage(pro, new PackageInfo(LocalizableString.T("Pro"), null, new PhotoVideoInfo(), new PhotoVideoInfo(true, true), "P")));
		store.Bus.Send(new CreatePackageGroup(AggregateID<PackageGroup>.Create(), new PackageGroupInfo(LocalizableString.T("Standard"),
			[new PackagePrice(none, new ProductPrice(ProductPriceDefinition.Gross, default, 0, 0)), new PackagePrice(pro, new ProductPrice(ProductPriceDefinition.Gross, default, 179, 179))])));
		var requests = new ConcurrentQueue<Request>();
		// Every first page gets data (both orders on the order path, otherwise one booking for
		// order 501 item 91), and every later page gets [], which ends the paging.
		using var server = Serve(requests, r => (200, !r.PathAndQuery.Contains("&page=1") ? "[]" : r.PathAndQuery.Contains("/orders") ? orders
			: """[{ "id": 7, "order_id": 501, "order_item_id": 91, "date_created": 1796120400, "start": 1797760800 }]"""), out var url);
		// Saved so that finally can restore the shared static state for the other tests.
		var (dataFolder, language) = (StoreHelper.DataFolder, Local.DefaultLanguage);
		StoreHelper.DataFolder = store.Folder;
		var app = new Application(["--port", Ui.FreePort().ToString(), "--customer", "TakeOff", "--RootUrl", "http://127.0.0.1/", "--woocUrl", url, "--woocUser", "ck", "--woocPass", "cs"]);
		try
		{
			Assert.True(app.Start());
			// Waits up to 20 s for the import to run: the booking's start 1797760800 is 2026-12-20
			// 10:00 UTC, which is read as local time, so the tandem appears on that day at 10:00.
			var tandem = SpinWait.SpinUntil(() => LocationProjection.Instance.GetScheduledOrderItems(Location.DefaultLocation, new DateOnly(2026, 12, 20)).Any(), 20000)
				? LocationProjection.Instance.GetScheduledOrderItems(Location.DefaultLocation, new DateOnly(2026, 12, 20)).Single() : null;
			Assert.Equal(new TimeOnly(10, 0), tandem?.Info.Appointment.Time);
			var paid = OrderProjection.Instance.Single(o => o.Order.ExternalReference == "501");
			var unpaid = OrderProjection.Instance.Single(o => o.Order.ExternalReference == "502");
			// Submitted comes from the order's zone-less date_created, 2026-12-01 10:15.
			Assert.Equal((paid.OrderID, new LocalDateTime(new DateOnly(2026, 12, 1), new TimeOnly(10, 15)).ToOffset()), (tandem!.Info.OrderID, paid.Submitted));
			var ticket = Assert.Single(paid.OrderItems.Select(i => i.OrderItem).OfType<TandemTicketOrderItem>()); // and the coupon's discount line
			// 378 is the 398.00 subtotal minus the 20.00 discount, and it is fully paid because
			// the order's status reads as Paid.
			Assert.Equal(("Tom", "Tim", "Pro", 378m, 378m), (paid.Order.Contact.FirstName, ticket.Contact.FirstName, (string)ticket.TandemInfo.CameraPackage.PackageName, paid.TotalAmount.GrossAmount, paid.PaidAmount));
			Assert.IsType<TandemVoucherOrderItem>(Assert.Single(unpaid.OrderItems).OrderItem);
			// The pending order leaves its whole 249 unpaid.
			Assert.Equal(("Ann", 249m, 0m), (unpaid.Order.Contact.FirstName, unpaid.UnpaidAmount, unpaid.PaidAmount));

			// Counts the stored events, runs the import again over the last month, and expects the
			// same count, so orders already imported add nothing.
			var events = File.ReadAllLines(Path.Combine(store.Folder, "manifest.events")).Length;
			new MainApp.Webshop.WooCommerceWorker(ConfigProjection.Instance, OrderProjection.Instance, VoucherCodeProvider.Instance).ImportFromWooCommerce(Time.Today.AddMonths(-1));
			Assert.Equal(events, File.ReadAllLines(Path.Combine(store.Folder, "manifest.events")).Length);
		}
		finally
		{
			app.Stop();
			// Replaces the program object so later tests see one without a customer.
			_ = new Application(["--RootUrl", "http://localhost/"]); // the program object as the other tests find it: no customer
			(StoreHelper.DataFolder, Local.DefaultLanguage) = (dataFolder, language);
		}
	}

	[Fact]
	public void PhoneNumbers_NationalToE164_GarbageRefused()
	{
		PhoneNumberHelper.Init();
		// The default language decides how a national number is read: under E, "(201) 555-0123"
		// becomes +1, and under D, "0171…" becomes +49 with the leading 0 dropped.
		Local.DefaultLanguage = Languages.E;
		Assert.Equal("+12015550123", PhoneNumberHelper.ParsePhoneNumber("(201) 555-0123"));
		Assert.Equal("+4917112345678", PhoneNumberHelper.ParsePhoneNumber("+49 171 12345678"));
		Local.DefaultLanguage = Languages.D;
		Assert.Equal("+4917112345678", PhoneNumberHelper.ParsePhoneNumber("0171 12345678"));
		Local.DefaultLanguage = Languages.E;

		// Free text, too few digits and whitespace all give null rather than an exception.
		Assert.Null(PhoneNumberHelper.ParsePhoneNumber("call me maybe"));
		Assert.Null(PhoneNumberHelper.ParsePhoneNumber("12"));
		Assert.Null(PhoneNumberHelper.ParsePhoneNumber(" "));

		var germany = Assert.Single(PhoneNumberHelper.GetPhoneCountrySpecifics(), c => c.Code == "DE");
		Assert.Equal(("Germany", "+49"), (germany.Name, germany.Dial_Code));
	}

	/// <summary>
	/// Headers is the listener's own collection for the request.
	/// </summary>
	sealed record Request(string Method, string PathAndQuery, System.Collections.Specialized.NameValueCollection Headers, string Body);

	/// <summary>An HTTP server on 127.0.0.1 (free port) that records each request and answers it with <paramref name="answer"/>.</summary>
	static HttpListener Serve(ConcurrentQueue<Request> requests, Func<Request, (int Status, string Body)> answer, out string url)
	{
		url = $"http://127.0.0.1:{Ui.FreePort()}";
		var listener = new HttpListener();
		listener.Prefixes.Add(url + "/");
		listener.Start();
		// Serves requests in the background until GetContextAsync throws, which happens once the
		// listener is stopped when the test disposes it.
		_ = Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				// The body is read in full before answer runs, so the callback can inspect it.
				using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
				var request = new Request(context.Request.HttpMethod, context.Request.Url!.PathAndQuery, context.Request.Headers, await reader.ReadToEndAsync());
				requests.Enqueue(request);
				var (status, body) = answer(request);
				var bytes = Encoding.UTF8.GetBytes(body);
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				await context.Response.OutputStream.WriteAsync(bytes);
				// Closing the response sends it and frees the context for the next request.
				context.Response.Close();
			}
		});
		return listener;
	}
}
