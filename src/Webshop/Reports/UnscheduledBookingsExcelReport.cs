/*
 * Builds a downloadable Excel sheet of tandem ticket bookings submitted within a date range that
 * have no appointment yet. GetBookings walks the order projection, keeps uncanceled
 * TandemTicketOrderItem entries, wraps each in a Booking that looks up its scheduling entry in the
 * location projection, and drops those with an appointment set. CreateWorkbook feeds that sequence
 * into one sheet whose columns each project a field of a Booking. Render returns a header row
 * whose download button is wired to GetMimeContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Location;
using BC.OrderItems;
using BC.Webshop;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Reports
{
    class UnscheduledBookingsExcelReport : ExcelReport
    {
        /// <summary>
        /// Fixed at construction; it both filters orders by submission date and appears in the file
        /// name.
        /// </summary>
        readonly DateRange dateRange;

        public UnscheduledBookingsExcelReport(DateRange dateRange) => this.dateRange = dateRange;

        protected override string FileName => $"{Translation.BookingsWithoutAppointment} ({dateRange.GetRangeString()})";

        public VNode Render()
        {
            return Row(
            [
                H4(Translation.BookingsWithoutAppointment, Styles.MRAuto),
                Button(Translation.Download).WithContent(GetMimeContent)
            ]);
        }

        protected override NPOI.SS.UserModel.IWorkbook CreateWorkbook()
        {
            var excelgenerator = new ACL.ExcelGenerator.ExcelGenerator();
            var sheet = excelgenerator.AddSheet(Translation.BookingsWithoutAppointment, GetBookings());

            sheet.AddColumn(Translation.PurchaseDate, b => b.OrderItem.Submitted.DateTime, new ACL.ExcelGenerator.Style(14));
            // Reads the same submission timestamp as the purchase date column; only the style
            // argument differs.
            sheet.AddColumn(Translation.BookingTime, b => b.OrderItem.Submitted.DateTime, new ACL.ExcelGenerator.Style(20));
            // When the item is not a BaseTandemOrderItem, the null-conditional falls back to
            // default before EmptyIfDefault is applied.
            sheet.AddColumn(Translation.DateOfExpiry, a => EmptyIfDefault((a.OrderItem.OrderItem as BaseTandemOrderItem)?.GetExpiry() ?? default), new ACL.ExcelGenerator.Style(14));
            sheet.AddColumn(Translation.Product, b => b.Tandem.Text.ToString());
            sheet.AddColumn(Translation.CameraPackage, a => a.GetCamString());
            // Filled only when a scheduled entry exists and reports a previous appointment; the is
            // true test also treats a missing entry as false.
            sheet.AddColumn(Translation.PreviousAppointment, b => b.ScheduledOrderItem?.HasPreviousAppointment is true ? b.ScheduledOrderItem.PreviousAppointment.AsDateTime() : "", new ACL.ExcelGenerator.Style(22));
            sheet.AddColumn(Translation.Name, b => b.Contact.FirstName + " " + b.Contact.LastName);
            sheet.AddColumn(Translation.ZipCode, b => b.Contact.ZIP);
            sheet.AddColumn(Translation.Email, b => b.Contact.EMail);
            sheet.AddColumn(Translation.ReviewMailDisabled, b => b.IsBlockedEmailAddress ? "x" : "");
            sheet.AddColumn(Translation.PhoneNumber, b => b.Contact.Phone1);
            sheet.AddColumn(Translation.PaymentState, b => b.PaymentState);
            // Only the first payment's method is shown; an order without payments yields null.
            sheet.AddColumn(T.PaymentMethod, b => b.Order.Payments.FirstOrDefault()?.PaymentInfo.PaymentMethod.ToString());
            sheet.AddColumn(Translation.Code, a => a.Tandem.GetCode());
            sheet.AddColumn(Translation.Gross, b => (double)b.Tandem.ValueInfo.Amount.GrossAmount, new ACL.ExcelGenerator.Style(4));
            sheet.AddColumn(Translation.Net, b => (double)b.Tandem.ValueInfo.Amount.NetAmount, new ACL.ExcelGenerator.Style(4));
            // Finds the service voucher used for this ticket via the scheduled entry's order item
            // ID, or the default ID when unscheduled; any missing link in the chain yields 0.
            sheet.AddColumn(Translation.VoucherPrice, b => (double)((Projection<OrderProjection>.Instance.GetServiceVoucherByUsedTicket(b.ScheduledOrderItem?.Info.OrderItemID ?? default)?.OrderItem as BaseTandemOrderItem)?.ValueInfo.Amount.GrossAmount ?? 0m), new ACL.ExcelGenerator.Style(4));
            sheet.AddColumn(Translation.IncludedTax, b => (double)b.Tandem.ValueInfo.Amount.VatAmount, new ACL.ExcelGenerator.Style(4));
            sheet.AddColumn(Translation.TaxRate, b => (double)b.Tandem.ValueInfo.Amount.VatPercent, new ACL.ExcelGenerator.Style(10));
            sheet.AddColumn("Tags", a => a.GetTags());
            sheet.AddColumn(Translation.Comment, b => b.GetAllComments());
            sheet.AddColumn(Translation.Reference, a => a.OrderItem.OrderItem.ExtKey);

            return excelgenerator.Generate();
        }

        IEnumerable<Booking> GetBookings()
        {
            // The into b continuation is needed so the appointment filter can use the
            // ScheduledOrderItem that Booking looks up.
            return from o in Projection<OrderProjection>.Instance
                   where dateRange.IsInRange(o.Submitted)
                   from i in o.OrderItems
                   where i.IsCanceled is false &&
                         i.OrderItem is TandemTicketOrderItem
                   select new Booking(o, i) into b
                   where b.ScheduledOrderItem is null || b.ScheduledOrderItem.Info.Appointment == default
                   select b;
        }

        class Booking : TandemOrderItemReportBase
        {
            public Booking(OrderEntry orderEntry, OrderItemEntry orderItemEntry) : base(orderEntry, orderItemEntry)
            {
                // May be null for items never scheduled, which GetBookings counts as having no
                // appointment.
                ScheduledOrderItem = Projection<LocationProjection>.Instance[orderItemEntry.OrderItem.OrderItemID];
            }

            public ScheduledOrderItemEntry ScheduledOrderItem { get; }
        }
    }
}
