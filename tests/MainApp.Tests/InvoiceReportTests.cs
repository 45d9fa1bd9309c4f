/*
 * Checks that the invoice report zips the stored PDF of an invoice issued today. After the invoice
 * is issued, the test waits for its PDF and checks that Download starts disabled. It then runs
 * Create invoices inside a session and reads the ZIP from the report's MIME content. The finally
 * block deletes the PDF file.
 */
using System.IO.Compression;
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Invoice.Command;
using BC.Billing.Order;
using MainApp.Webshop.Invoice;
using MainApp.Webshop.Reports;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Reports › Webshop › Invoices: "Create invoices" packs the stored PDFs of the month's invoices into a ZIP to download.</summary>
public class InvoiceReportTests
{
	[Fact]
	public void CreateInvoices_ZipsTheStoredPdfOfTheMonthsInvoice()
	{
		using var store = new TestStore();
		// Reuses the templates of InvoiceSaverTests so the invoice gets a PDF.
		InvoiceSaverTests.AddInvoiceTemplate(store);
		var invoice = AggregateID<Invoice>.Create();
		var price = PriceInfo.FromGross(119m, 0.19m);
		store.Bus.Send(new IssueInvoice(invoice, new InvoiceInfo(AggregateID<Order>.Create(), Time.Today,
			[new InvoiceItem(LocalizableString.T("Tandem jump"), null, price, 1, price, UnitType.None, default)]), MonthInvoiceNumberRangeProvider.Instance));
		// The entry's number names the ZIP entry, and its timestamp and ID name the PDF path.
		var entry = InvoiceProjection.Instance.GetInvoiceForDateRange(Time.Today, Time.Today).Single(i => i.InvoiceID == invoice);
		try
		{
			Assert.True(Eventually(() => InvoiceSaver.GetPdfBytes(entry) is { Length: > 4 }));
			var report = new InvoiceReport(new DateRange());
			Assert.True(Clickable(report.Render(), "Download", evenDisabled: true).Attributes.ContainsKey("disabled")); // nothing to download yet
			var session = Task.Run(() => new Session(new ACL.UI.Manager.SessionStartupInfo())).Result; // the button reads the session's language
			session.Invoke(() => Click(report.Render, "Create invoices"));
			Assert.True(Eventually(() => report.HasResult));

			using var file = new MemoryStream();
			report.GetMimeContent().WriteTo(file);
			file.Position = 0;
			// Exactly one entry, because the range holds only this invoice.
			var pdf = Assert.Single(new ZipArchive(file).Entries);
			Assert.Equal($"Invoices/Invoice_{entry.Info.Number}.pdf", pdf.FullName);
		}
		finally
		{
			File.Delete(Path.Combine(ACL.UI.Manager.Application.ExeDirectory, "..", "db", "pdf", entry.Timestamp.ToString("yyyy"), entry.Timestamp.ToString("MM"), $"{entry.InvoiceID.ID}.pdf"));
		}
	}

	/// <summary>
	/// Polls every 250 ms for up to 30 seconds and returns a final check, so a success just after
	/// the loop still counts.
	/// </summary>
	static bool Eventually(Func<bool> condition)
	{
		for (var waited = 0; waited < 30_000 && !condition(); waited += 250) Thread.Sleep(250);
		return condition();
	}
}
