/*
 * Builds a zip of invoice and reversion PDFs for a date range on a thread-pool worker, and shows
 * its progress in a UI row that redraws every second. Render's create button calls Start. Start
 * uses the lock to refuse a second run while one is active, then resets the result and the
 * progress. The worker sets TotalCount, writes one zip entry per available PDF and stores the
 * archive bytes in Result, which GetBytes hands to the download. Any exception leaves Result null,
 * so HasResult stays false.
 */
using System.Linq;
using ACL.MUI;

namespace MainApp.Webshop.Reports;

internal class InvoiceReport : Report
{
	private DateRange dateRange;

	/// <summary>
	/// Guards only the check-and-set of IsWorking in Start. The worker clears IsWorking without
	/// taking it.
	/// </summary>
	private readonly object Lock;

	private byte[] Result;

	protected override string FileName => BC.Webshop.Translation.Invoices;

	protected override string ResultingFileType => "zip";

	public bool IsWorking { get; private set; }

	public int TotalCount { get; private set; }

	public int CurrentProgress { get; private set; }

	public bool HasResult => Result != null;

	public InvoiceReport(DateRange dateRange)
	{
		this.dateRange = dateRange;
		Lock = new object();
	}

	protected override byte[] GetBytes()
	{
		return Result;
	}

	private void Start()
	{
		lock (Lock)
		{
			if (IsWorking)
			{
				return;
			}
			IsWorking = true;
			Result = null;
			CurrentProgress = 0;
		}
		// The language is read on the calling thread and captured by the worker delegate, so file
		// names use the requesting session's language.
		ACL.Sys.Languages language = ACL.UI.Manager.BaseSession<Session>.Instance.Language;
		System.Threading.ThreadPool.QueueUserWorkItem(delegate
		{
			try
			{
			// Start.Value and End.Value throw if either bound is null. The catch below turns that
			// into a null Result.
			BC.Billing.Invoice.InvoiceProjection.InvoiceEntry[] invoices = ACL.ES.Projection<BC.Billing.Invoice.InvoiceProjection>.Instance.GetInvoiceForDateRange(dateRange.Start.Value, dateRange.End.Value).ToArray();
			TotalCount = invoices.Length;
			using System.IO.MemoryStream stream = new System.IO.MemoryStream();
			using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create))
			{
				foreach (BC.Billing.Invoice.InvoiceProjection.InvoiceEntry invoiceEntry in invoices)
				{
					(byte[], string) singleInvoicePDF = GetSingleInvoicePDF(invoiceEntry, language);
					byte[] pdfBytes = singleInvoicePDF.Item1;
					string fileName = singleInvoicePDF.Item2;
					// Only entries that have PDF bytes are counted. If two of ten PDFs are null,
					// the counter ends at 8/10.
					if (pdfBytes != null)
					{
						System.IO.Compression.ZipArchiveEntry zipEntry = archive.CreateEntry(fileName + ".pdf");
						using (System.IO.Stream zipEntryStream = zipEntry.Open())
						{
							zipEntryStream.Write(pdfBytes, 0, pdfBytes.Length);
						}
						CurrentProgress++;
					}
				}
			}
			// This is read after the archive's using block, because disposing the ZipArchive is
			// what writes the zip's central directory. Reading it earlier would give an incomplete
			// zip.
			Result = stream.ToArray();
			}
			catch (System.Exception)
			{
				Result = null;
			}
			finally
			{
				IsWorking = false;
			}
		});
	}

	private static (byte[] bytes, string fileName) GetSingleInvoicePDF(BC.Billing.Invoice.InvoiceProjection.InvoiceEntry invoiceEntry, ACL.Sys.Languages language)
	{
		byte[] pdfBytes = MainApp.Webshop.Invoice.InvoiceSaver.GetPdfBytes(invoiceEntry);
		ACL.Sys.InternationalString folderName = ((!invoiceEntry.IsReversion) ? BC.Webshop.Translation.Invoices : BC.Webshop.Translation.Reversions);
		ACL.Sys.InternationalString fileTypeName = ((!invoiceEntry.IsReversion) ? BC.Webshop.Translation.Invoice : BC.Webshop.Translation.Reversion);
		// Puts invoices and reversions into separate folders inside the zip. With English texts,
		// invoice number 1001 becomes "Invoices/Invoice_1001".
		string fileName = $"{folderName.GetText(language)}/{fileTypeName.GetText(language)}_{invoiceEntry.Info.Number}";
		return (bytes: pdfBytes, fileName: fileName);
	}

	public ACL.UI.React.VNode Render()
	{
		// The one-second refresh keeps the progress counter and the button states current while
		// the worker runs.
		ACL.UI.React.UIContext.RefreshIn(System.TimeSpan.FromSeconds(1.0));
		return ACL.MUI.DOM.Row(ACL.NUI.Styles.ItemsBaseline, ACL.MUI.DOM.H4(BC.Webshop.Translation.Invoices, ACL.NUI.Styles.MRAuto), ACL.MUI.DOM.Text($"{CurrentProgress}/{TotalCount}", Styles.ReportNumberCounter), ACL.MUI.DOM.Button(BC.Webshop.Translation.CreateInvoices, ACL.MUI.DOM.ButtonType.Outlined, Start, !IsWorking).AndStyle(ACL.NUI.Styles.MR2), ACL.MUI.DOM.Button(BC.Webshop.Translation.Download, ACL.MUI.DOM.ButtonType.Outlined, (System.Func<ACL.MUI.CommandAction>)null, HasResult).WithContent(GetMimeContent));
	}
}
