/*
 * Exports active payments whose timestamp falls in the date range to a single-sheet Excel
 * workbook, one row per payment. Each payment is paired with its order so that the contact columns
 * can be filled. GetPayments produces these pairs by scanning every order in the order projection.
 * CreateWorkbook maps the pairs to columns in a fixed order. Render offers the file through the
 * inherited GetMimeContent.
 */
using ACL.MUI;
using BC.Billing.Order;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Linq;

namespace MainApp.Webshop.Reports;

internal class PaymentExcelReport : ExcelReport
{
	/// <summary>
	/// These are built-in Excel number format indices: 14 is a short date, 20 is h:mm and 4 is
	/// "#,##0.00".
	/// </summary>
	private const short BuiltinDateFormat = 14;

	private const short BuiltinTimeFormat = 20;

	private const short BuiltinNumberFormat = 4;

	private DateRange dateRange;

	/// <summary>
	/// The range bounds use their default string form. Report later lowercases the whole name and
	/// replaces spaces with underscores.
	/// </summary>
	protected override string FileName => $"{BC.Webshop.Translation.Payments}_{dateRange.Start.Value}_{dateRange.End.Value}";

	public PaymentExcelReport(DateRange dateRange)
	{
		this.dateRange = dateRange;
	}

	public ACL.UI.React.VNode Render()
	{
		return ACL.MUI.DOM.Row(ACL.MUI.DOM.H4(BC.Webshop.Translation.Payments, ACL.NUI.Styles.MRAuto), ACL.MUI.DOM.Button(BC.Webshop.Translation.Download, ACL.MUI.DOM.ButtonType.Outlined, (System.Func<ACL.MUI.CommandAction>)null).WithContent(GetMimeContent));
	}

	protected override IWorkbook CreateWorkbook()
	{
		ACL.ExcelGenerator.ExcelGenerator excelGenerator = new ACL.ExcelGenerator.ExcelGenerator();
		IEnumerable<Payment> payments = GetPayments();
		ACL.ExcelGenerator.Sheet<Payment> sheet = excelGenerator.AddSheet(BC.Webshop.Translation.Payments, payments);
		sheet.AddColumn(BC.Webshop.Translation.OrderID, (Payment p) => p.PaymentEntry.PaymentInfo.OrderID.ID.ToString());
		// The same DateTime fills this column and the next one, and only the cell style differs.
		// DateTime keeps the offset's local clock time and drops the offset.
		sheet.AddColumn(BC.Webshop.Translation.EffectivePaymentDate, (Payment p) => p.PaymentEntry.DateTimeOffset.DateTime, new ACL.ExcelGenerator.Style(BuiltinDateFormat));
		sheet.AddColumn(BC.Webshop.Translation.PaymentTime, (Payment p) => p.PaymentEntry.DateTimeOffset.DateTime, new ACL.ExcelGenerator.Style(BuiltinTimeFormat));
		sheet.AddColumn(BC.Webshop.Translation.Name, (Payment p) => p.OrderEntry.Order.Contact.FirstName + " " + p.OrderEntry.Order.Contact.LastName);
		sheet.AddColumn(BC.Webshop.Translation.ZipCode, (Payment p) => p.OrderEntry.Order.Contact.ZIP);
		sheet.AddColumn(BC.Webshop.Translation.Email, (Payment p) => p.OrderEntry.Order.Contact.EMail);
		sheet.AddColumn(BC.Webshop.Translation.PhoneNumber, (Payment p) => p.OrderEntry.Order.Contact.Phone1);
		sheet.AddColumn(ACL.MUI.T.PaymentMethod, (Payment p) => p.PaymentEntry.PaymentInfo.PaymentMethod.ToString());
		// The decimal amount is converted to double so that it is written as a numeric cell with
		// two decimals.
		sheet.AddColumn(BC.Webshop.Translation.Price, (Payment p) => (double)p.PaymentEntry.PaymentInfo.Amount, new ACL.ExcelGenerator.Style(BuiltinNumberFormat));
		sheet.AddColumn(BC.Webshop.Translation.Comment, (Payment p) => p.PaymentEntry.Remark);
		return excelGenerator.Generate();
	}

	private IEnumerable<Payment> GetPayments()
	{
		// This is lazy, so the whole order projection is scanned when the sheet enumerates it.
		// Orders with no matching payment add no rows.
		return ACL.ES.Projection<OrderProjection>.Instance.SelectMany((OrderEntry orderEntry) => from p in orderEntry.Payments
			where dateRange.IsInRange(p.DateTimeOffset) && p.State == BC.Billing.Payment.PaymentState.Aktiv
			select new Payment(orderEntry, p));
	}

	/// <summary>
	/// Pairs a payment with its owning order. This gives the column selectors both the payment data
	/// and the contact data.
	/// </summary>
	private record Payment(OrderEntry OrderEntry, BC.Billing.Payment.PaymentProjection.PaymentEntry PaymentEntry);
}
