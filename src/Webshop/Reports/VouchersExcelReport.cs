/*
 * Builds a downloadable Excel workbook listing voucher purchases. GetVouchers picks the orders
 * submitted within the date range and keeps each order item that is not canceled and is a
 * TandemVoucherOrderItem, one row per such item. CreateWorkbook defines a column per field through
 * selector lambdas over these rows, and Render shows a heading with a download button whose
 * content comes from GetMimeContent. FileName joins the vouchers caption with the range text.
 */
using BC.Webshop;
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.ExcelGenerator;
using static ACL.MUI.DOM;
using ACL.NUI;
using ACL.UI.React;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using NPOI.SS.UserModel;
using Math = System.Math;
using Style = ACL.ExcelGenerator.Style;

namespace MainApp.Webshop.Reports;

internal class VouchersExcelReport : ExcelReport
{
    private DateRange dateRange;

    public VouchersExcelReport(DateRange dateRange) =>
        this.dateRange = dateRange;

    protected override string FileName => $"{Translation.Vouchers} ({dateRange.GetRangeString()})";

    public VNode Render()
    {
        return Row(
            H4(Translation.Vouchers, Styles.MRAuto, null),
            Button(Translation.Download, ButtonType.Text, null, Size.Medium).WithContent(GetMimeContent));
    }

    protected override IWorkbook CreateWorkbook()
    {
        var eg = new ExcelGenerator();
        var sheet = eg.AddSheet<Voucher>(Translation.Vouchers, GetVouchers());
        sheet.AddColumn(Translation.Name, v => v.Contact.FirstName + " " + v.Contact.LastName);
        sheet.AddColumn(Translation.Email, v => v.Contact.EMail);
        sheet.AddColumn(Translation.PhoneNumber, v => v.Contact.Phone1);
        sheet.AddColumn(Translation.PurchaseDate, v => v.Order.Submitted.DateTime, new Style(DateFormat: 22));
        sheet.AddColumn(Translation.DateOfExpiry, v => EmptyIfDefault(v.Tandem.GetExpiry()), new Style(DateFormat: 14));
        sheet.AddColumn(Translation.Redeemed,
            v => EmptyIfDefault((v.Tandem as TandemVoucherOrderItem)?.VoucherInfo.Redemption ?? default),
            new Style(DateFormat: 14));
        sheet.AddColumn(Translation.Product, v => $"{v.Tandem.Text}");
        sheet.AddColumn(Translation.CameraPackage, v => v.GetCamString());
        sheet.AddColumn(Translation.Gross, v => (double)v.Tandem.ValueInfo.Amount.GrossAmount, new Style(DateFormat: 4));
        sheet.AddColumn(Translation.Net, v => (double)v.Tandem.ValueInfo.Amount.NetAmount, new Style(DateFormat: 4));
        sheet.AddColumn(Translation.IncludedTax, v => (double)v.Tandem.ValueInfo.Amount.VatAmount, new Style(DateFormat: 4));
        sheet.AddColumn(Translation.TaxRate, v => (double)v.Tandem.ValueInfo.Amount.VatPercent, new Style(DateFormat: 10));
        sheet.AddColumn(Translation.Code, v => v.Tandem.GetCode());
        sheet.AddColumn(Translation.RelatedCode, v => GetRelatedCode(v.Tandem));
        sheet.AddColumn(Translation.ResultingAppointment,
            v => Projection<LocationProjection>.Instance[Report.GetRelatedOrderItem(v.Tandem)?.OrderItemID ?? default]?.Info.Appointment.Date.ToShortDateString());
        sheet.AddColumn(Translation.Unpaid, UnpaidAmountString);
        sheet.AddColumn("Tags", a => a.GetTags());
        sheet.AddColumn(Translation.Comment, v => v.GetAllComments());
        sheet.AddColumn(Translation.Reference, a => a.OrderItem.OrderItem.ExtKey);
        return eg.Generate();
    }

    private CellValue UnpaidAmountString(Voucher voucher)
    {
        // Reports the smaller of the order's and the item's unpaid amounts: order unpaid 50 and
        // item unpaid 80 give 50, and zero or less gives an empty cell.
        decimal amount = Math.Min(voucher.Order.UnpaidAmount, voucher.OrderItem.UnpaidAmount);
        return amount > 0 ? amount.ToCurrencyString() : string.Empty;
    }

    /// <summary>
    /// Adds nothing to the base class beyond passing the order and order item pair through its
    /// primary constructor.
    /// </summary>
    private class Voucher(OrderEntry orderEntry, OrderItemEntry orderItemEntry)
        : TandemOrderItemReportBase(orderEntry, orderItemEntry);

    private IEnumerable<Voucher> GetVouchers()
    {
        // Evaluated lazily, so the projection is read when the workbook is generated, not when the
        // report is constructed.
        return Projection<OrderProjection>.Instance.Where(o => dateRange.IsInRange(o.Submitted))
            .SelectMany(o => o.OrderItems.Where(i => !i.IsCanceled && i.OrderItem is TandemVoucherOrderItem)
                .Select(i => new Voucher(o, i)));
    }
}
