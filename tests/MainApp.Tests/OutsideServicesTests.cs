/*
 * Runs the program's outside-service modules inside the test process. The payment and SMS engines
 * are mounted through Serve on a local HttpListener that routes by path prefix, and the tests
 * drive them over real HTTP. The print server's HTML-to-PDF conversion is checked by turning the
 * PDF back into text with an external tool. Sun times and the gzip customer import are called
 * directly. Tests that change static state (the store's data folder, the imported customer list)
 * put it back in finally blocks. The extern alias makes the payment engine's Payment namespace
 * reachable only through the PaymentEngine alias.
 */
extern alias PaymentEngine;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using ACL.Net;
using GarreMex.SMS;
using PaymentEngine::Payment;

namespace MainApp.Tests;

/// <summary>The stand-ins of the outside services (stubs/): payment, SMS, print server, sun times, JumpRun import.</summary>
public class OutsideServicesTests
{
	/// <summary>
	/// Shared by every test in the class; the synchronous .Result calls block until the local
	/// server has answered.
	/// </summary>
	static readonly HttpClient Http = new();

	[Fact]
	public void Payment_StaysUnpaidUntilTheTestReportsIt()
	{
		var reported = new List<TransactionInfo>();
		// Every state the engine reports is appended to the list. With simulate off, the test
		// expects changes only from the pay page's link or from ReportState.
		Engine.Init(reported.Add, simulate: false);
		using var server = Serve(Engine.HandlerPrefix, Engine.Handler);
		string? id = null, payPage = null;

		// The callbacks record their values as StartPayment calls them: the id is captured by the
		// assignment inside the return-URL interpolation, and payPage receives the pay page URL.
		// Both stay null until then.
		Engine.StartPayment(new PaymentInfo { Amount = 249.90m, FirstName = "Ann", LastName = "Lee", Description = "Invoice 17", PaymentMethod = PaymentMethod.HobexWeb },
			server.Url, i => $"{server.Url}shop?IDPayment={id = i}", url => payPage = url, null);
		// Loading the pay page shows the amount but must not report anything yet.
		var page = Http.GetStringAsync(payPage).Result;
		Assert.Contains("249.90", page);
		Assert.Empty(reported);

		// Takes the page's first href as the way back to the shop. It is resolved against the pay
		// page URL in case it is relative.
		var back = Regex.Match(page, "href=\"([^\"]+)\"").Groups[1].Value;
		// Following the link lands on the shop URL carrying the payment id, and it produces
		// exactly one report: Failed and not paid.
		Assert.Contains($"shop?IDPayment={id}", Http.GetStringAsync(new Uri(new Uri(payPage!), back)).Result);
		var failed = Assert.Single(reported);
		Assert.Equal((id, TransactionInfo.States.Failed, false), (failed.ID, failed.State, failed.Paid));

		// An explicit Paid report appends a further entry, so the last entry is the one checked.
		Engine.ReportState(id!, TransactionInfo.States.Paid);
		Assert.True(reported.Last().Paid);
	}

	[Fact]
	public void Sms_LandsInTheOutbox_DeliveryReportReachesTheCallback()
	{
		var dataFolder = ACL.ES.StoreHelper.DataFolder;
		// Points the static data folder at a fresh temp folder so the outbox holds only this
		// test's file, which Assert.Single relies on. The old value is kept to be restored.
		ACL.ES.StoreHelper.DataFolder = Directory.CreateTempSubdirectory("mainapp-sms").FullName;
		try
		{
			var statuses = new List<SmsStatusInfo>();
			var sms = new SmsEngine(statuses.Add);
			using var server = Serve(SmsEngine.HandlerPrefix, sms.Handler);
			var id = Guid.NewGuid();

			// Sending writes the message to an outbox file and reports TransmissionUnconfirmed
			// straight away.
			sms.SendMessage(new SmsInfo(id, "+4917612345678", "Your jump is on load 7"), server.Url);
			var outbox = File.ReadAllText(Assert.Single(Directory.GetFiles(SmsEngine.OutboxFolder)));
			Assert.Contains("+4917612345678", outbox);
			Assert.Contains("Your jump is on load 7", outbox);
			Assert.Equal(new SmsStatusInfo(id, SmsStatus.TransmissionUnconfirmed), statuses.Last());

			// A delivery report is a JSON POST to the handler prefix. The $$ raw string keeps
			// single braces literal and uses {{id}} for the message id.
			var report = Http.PostAsync(server.Url + SmsEngine.HandlerPrefix, new StringContent($$"""{"MessageID": "{{id}}", "Status": "Transmitted"}""")).Result;
			Assert.Equal(HttpStatusCode.OK, report.StatusCode);
			Assert.Equal(new SmsStatusInfo(id, SmsStatus.Transmitted), statuses.Last());
			// A report body without a message id is answered with 400.
			Assert.Equal(HttpStatusCode.BadRequest, Http.PostAsync(server.Url + SmsEngine.HandlerPrefix, new StringContent("{}")).Result.StatusCode);
		}
		finally
		{
			// The temp folder is deleted while the property still points to it, and only then is
			// the old path restored.
			Directory.Delete(ACL.ES.StoreHelper.DataFolder, true);
			ACL.ES.StoreHelper.DataFolder = dataFolder;
		}
	}

	[Fact]
	public void PrintServer_MakesAPdfOfThePageAndItsAttachments()
	{
		// Serves resources by name: the empty name is the main page, and ticket.css is its linked
		// stylesheet. Any other name gets an empty string.
		var files = new Dictionary<string, string>
		{
			[""] = """<html><head><link rel="stylesheet" href="ticket.css"></head><body><h1>Tandem ticket</h1><p class="name">Skydiver</p></body></html>""",
			["ticket.css"] = """.name::after { content: " Stylesheet"; }""",
		};
		// The converter requests the page and its stylesheet through the callback.
		var pdf = PrintServer.Server.ConvertBytesToPdf(name => Encoding.UTF8.GetBytes(files.GetValueOrDefault(name, "")), null, true);

		Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
		var text = PdfText(pdf);
		Assert.Contains("Tandem", text);
		Assert.Contains("Skydiver", text);
		// This word exists only in the CSS ::after rule, so finding it proves the linked
		// stylesheet was fetched and applied.
		Assert.Contains("Stylesheet", text);
	}

	[Fact]
	public void SunTimes_BerlinAtMidsummer()
	{
		// A fixed UTC+2 zone with no daylight-saving rules, so the expected times do not depend on
		// the machine's time zone.
		var summerTime = TimeZoneInfo.CreateCustomTimeZone("CEST", TimeSpan.FromHours(2), "CEST", "CEST");
		var (type, rise, set) = SunTimes.SunTimes.CalculateSunRiseSetTimes(52.52, 13.405, new DateTime(2024, 6, 21), summerTime);

		Assert.Equal(SunTimes.ResultType.RiseAndSet, type);
		// Each window allows three minutes on either side of the expected time.
		Assert.InRange(rise, new DateTime(2024, 6, 21, 4, 40, 0), new DateTime(2024, 6, 21, 4, 46, 0));   // 04:43
		Assert.InRange(set, new DateTime(2024, 6, 21, 21, 30, 0), new DateTime(2024, 6, 21, 21, 36, 0));  // 21:33
	}

	[Fact]
	public void JRImport_ReadsTheGzipCustomerFile()
	{
		// A private temp folder; the finally block deletes it.
		var folder = Directory.CreateTempSubdirectory("mainapp-jr").FullName;
		try
		{
			var path = Path.Combine(folder, "Customers.gz");
			// The using block closes the gzip stream and the file before the import reads them.
			// The second customer has only a number and a first name, so it also checks that
			// sparse entries load.
			using (var gzip = new GZipStream(File.Create(path), CompressionLevel.Fastest))
				gzip.Write(Encoding.UTF8.GetBytes("""
					[{ "JumpRunNo": 1042, "FirstName": "Ann", "LastName": "Lee", "Phone2": "+1 555 0101", "Birthdate": "1990-05-01T00:00:00+00:00", "TotalBalance": -35.50,
					   "Days": [{ "Date": "2023-08-12", "Balance": -35.50, "Details": [
					      { "Kind": "Invoice", "MoneyValue": -60.00, "ItemName": "Tandem", "Load": "7" },
					      { "MoneyValue": 24.50, "Type": "Cash", "Kind": "Payment", "Comment": "at the desk" } ] }] },
					 { "JumpRunNo": 7, "FirstName": "Bo" }]
					"""));

			JRImport.Customer.UpdateFromFile(path);

			// Customers keep the order they have in the file.
			Assert.Equal(new[] { 1042, 7 }, JRImport.Customer.List!.Select(c => c.JumpRunNo));
			var ann = JRImport.Customer.List[0];
			Assert.Equal(("Lee", "+1 555 0101", -35.50m, 1990), (ann.LastName, ann.Phone2, ann.TotalBalance, ann.Birthdate!.Value.Year));
			var day = Assert.Single(ann.Days);
			Assert.Equal(new DateOnly(2023, 8, 12), day.Date);
			// Detail entries are typed by their Kind field: the first becomes an Invoice and the
			// second a Payment, whose Type text "Cash" is parsed into the enum.
			Assert.Collection(day.Details,
				e => Assert.Equal(("Tandem", "7"), (((JRImport.Invoice)e).ItemName, ((JRImport.Invoice)e).Load)),
				e => Assert.Equal((JRImport.PaymentType.Cash, 24.50m), (((JRImport.Payment)e).Type, e.MoneyValue)));
			// LastModified is taken from the file's last write time in UTC.
			Assert.Equal(File.GetLastWriteTimeUtc(path), JRImport.Customer.LastModified);
		}
		finally
		{
			// The list is static, so it is reset to keep the imported customers out of other
			// tests.
			JRImport.Customer.List = null;
			Directory.Delete(folder, true);
		}
	}

	/// <summary>A web server on 127.0.0.1 (a free port) that answers <paramref name="prefix"/> with <paramref name="handler"/>, as the program's AddHandler does.</summary>
	static LocalServer Serve(string prefix, Func<HttpHandlerArgs, bool> handler)
	{
		// Ui.FreePort supplies the port. HttpListener prefixes must end in a slash.
		var url = $"http://127.0.0.1:{Ui.FreePort()}/";
		var listener = new HttpListener { Prefixes = { url } };
		listener.Start();
		// The request loop runs in the background until the listener is closed. After that,
		// GetContextAsync fails and ends the discarded task.
		_ = Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				var context = await listener.GetContextAsync();
				// Strips the surrounding slashes. Example: with prefix "pay", the path
				// "/pay/page/" becomes "pay/page", and SubPath becomes "page".
				var path = context.Request.Url!.AbsolutePath.Trim('/');
				var body = new MemoryStream();
				// The whole body is read before the handler runs, because the handler receives it
				// as a byte array.
				context.Request.InputStream.CopyTo(body);
				var args = new HttpHandlerArgs(new HttpRequest { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, Arguments = new Arguments(context.Request.Url.Query), ContentBytes = body.ToArray() })
					{ SubPath = path.StartsWith(prefix) ? path[prefix.Length..].TrimStart('/') : path };
				// Answers 404 when the path lacks the prefix, when the handler returns false, or
				// when the handler sets no response.
				var response = path.StartsWith(prefix) && handler(args) && args.Response != null ? args.Response : new HttpResponse("not found") { StatusCode = 404 };
				context.Response.StatusCode = response.StatusCode;
				context.Response.ContentType = response.ContentType;
				context.Response.OutputStream.Write(response.Body);
				// Closing the response sends it and frees the context for the next request.
				context.Response.Close();
			}
		});
		return new LocalServer(listener, url);
	}

	sealed record LocalServer(HttpListener Listener, string Url) : IDisposable
	{
		/// <summary>
		/// Closing the listener makes IsListening false and ends the request loop.
		/// </summary>
		public void Dispose() => Listener.Close();
	}

	/// <summary>The PDF's text, by poppler's pdftotext (installed by .ci/run).</summary>
	static string PdfText(byte[] pdf)
	{
		// GetTempFileName creates an empty file, which the PDF bytes then overwrite.
		var file = Path.GetTempFileName();
		try
		{
			File.WriteAllBytes(file, pdf);
			// The "-" argument makes pdftotext write the text to standard output, which is read to
			// its end.
			using var process = Process.Start(new ProcessStartInfo("pdftotext", [file, "-"]) { RedirectStandardOutput = true })!;
			return process.StandardOutput.ReadToEnd();
		}
		finally
		{
			File.Delete(file);
		}
	}
}
