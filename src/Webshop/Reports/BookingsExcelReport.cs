/*
 * Builds a downloadable spreadsheet of tandem order items from orders submitted within a given
 * date range. GetBookings filters orders by submission date and then wraps every
 * BaseTandemOrderItem in a Booking row, canceled or not. When each Booking is constructed, it
 * resolves its scheduled slot and location from the location projection. CreateWorkbook lays out
 * one sheet with a column per field, and Render shows a heading and a download button fed by the
 * base report's GetMimeContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.Sys;
using BC;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;
using ACL.ExcelGenerator;
using ACL.MUI;
using ACL.NUI;
using NPOI.SS.UserModel;

namespace MainApp.Webshop.Reports
{
   class BookingsExcelReport : ExcelReport
   {
      private readonly DateRange dateRange;


      /// <summary>
      /// The range selects orders only by when they were submitted, so items with reservation dates
      /// outside it still appear.
      /// </summary>
      public BookingsExcelReport(DateRange dateRange) => this.dateRange = dateRange;


      protected override string FileName => $"{BC.Webshop.Translation.Bookings} ({dateRange.GetRangeString()})";

      public ACL.UI.React.VNode Render()
      {
         return DOM.Row(
            DOM.H4(BC.Webshop.Translation.Bookings, Styles.MRAuto),
             DOM.Button(BC.Webshop.Translation.Download).WithContent(
               GetMimeContent));
      }


      protected override IWorkbook CreateWorkbook()
      {
         var gen = new ExcelGenerator();

         var sheet = gen.AddSheet(BC.Webshop.Translation.Bookings, GetBookings());

         // Purchase date and booking time read the same submission timestamp; only the cell style
         // passed differs.
         sheet.AddColumn(BC.Webshop.Translation.PurchaseDate, a => a.OrderItem.Submitted.DateTime, new Style(14));
         sheet.AddColumn(BC.Webshop.Translation.BookingTime, a => a.OrderItem.Submitted.DateTime, new Style(20));
         sheet.AddColumn(BC.Webshop.Translation.DateOfExpiry, a => EmptyIfDefault((a.OrderItem.OrderItem as BaseTandemOrderItem)?.GetExpiry() ?? default), new Style(14));
         sheet.AddColumn(InternationalString.T("Tandem voucher", "Tandemgutschein"), b => b.Tandem is TandemVoucherOrderItem ? "x" : "");
         sheet.AddColumn(BC.Webshop.Translation.Product, a => a.Tandem.Text.ToString());
         sheet.AddColumn(BC.Webshop.Translation.CameraPackage, a => a.GetCamString());
         sheet.AddColumn(BC.Webshop.Translation.Location, b => b.Location?.Info.Title);
         // Items without a scheduled entry get an empty string in place of a reservation date.
         sheet.AddColumn(BC.Webshop.Translation.ReservationDate, b => b.ScheduledOrderItem == null ? "" : b.ScheduledOrderItem.Info.Appointment.AsDateTime(), new Style(22));
         sheet.AddColumn(BC.Webshop.Translation.Name, b => b.Contact.FirstName + " " + b.Contact.LastName);
         sheet.AddColumn(BC.Webshop.Translation.ZipCode, b => b.Contact.ZIP);
         sheet.AddColumn(BC.Webshop.Translation.Email, b => b.Contact.EMail);
         sheet.AddColumn(BC.Webshop.Translation.PhoneNumber, b => b.Contact.Phone1);
         sheet.AddColumn(BC.Webshop.Translation.PaymentState, b => b.PaymentState);
         // Only the order's first payment is reported; an order with no payments yields null for
         // this cell.
         sheet.AddColumn(T.PaymentMethod, b => b.Order.Payments.FirstOrDefault()?.PaymentInfo.PaymentMethod.ToString());
         sheet.AddColumn(BC.Webshop.Translation.Code, a => a.Tandem.GetCode());
         sheet.AddColumn(BC.Webshop.Translation.RelatedCode, a => Report.GetRelatedCode(a.Tandem));
         sheet.AddColumn(BC.Webshop.Translation.Gross, b => (double)b.Tandem.ValueInfo.Amount.GrossAmount, new Style(4));
         sheet.AddColumn(BC.Webshop.Translation.Net, b => (double)b.Tandem.ValueInfo.Amount.NetAmount, new Style(4));
         sheet.AddColumn(BC.Webshop.Translation.IncludedTax, b => (double)b.Tandem.ValueInfo.Amount.VatAmount, new Style(4));
         sheet.AddColumn(BC.Webshop.Translation.TaxRate, b => (double)b.Tandem.ValueInfo.Amount.VatPercent, new Style(10));
         // A default reversion date is written as an empty cell rather than as a formatted default
         // date.
         sheet.AddColumn(BC.Webshop.Translation.Reversion, b => (b.Order.ReversionDate == default ? "" : b.Order.ReversionDate.ToShortDateString()));
         sheet.AddColumn(BC.Webshop.Translation.DeletionReason, b => b.Order.ReasonForCancellation);
         sheet.AddColumn("Tags", a => a.GetTags());
         sheet.AddColumn(BC.Webshop.Translation.Comment, b => b.GetAllComments());

         return gen.Generate();
      }

      /// <summary>
      /// Unlike the appointment report, canceled items are not filtered out here. The date test
      /// runs on each order's Submitted value before its items are expanded, so all tandem items of
      /// a matching order are included together.
      /// </summary>
      private IEnumerable<Booking> GetBookings()
      {
         return Projection<OrderProjection>.Instance.Where(o => dateRange.IsInRange(o.Submitted))
                                   .SelectMany(o => o.OrderItems
                                                     .Where(i => i.OrderItem is BaseTandemOrderItem)
                                                     .Select(i => new Booking(o, i)));
      }

      /// <summary>
      /// Extends the shared tandem row data with the item's scheduled entry and location, both
      /// nullable, which the location and reservation-date columns read.
      /// </summary>
      private class Booking : TandemOrderItemReportBase
      {
         public ScheduledOrderItemEntry? ScheduledOrderItem { get; }


         public LocationEntry? Location { get; }


         public Booking(OrderEntry orderEntry, OrderItemEntry orderItemEntry) 
            : base(orderEntry, orderItemEntry)
         {
            // Looks up the scheduled entry by order item ID. A null result is what the
            // reservation-date column checks for.
            ScheduledOrderItem = Projection<LocationProjection>.Instance[orderItemEntry.OrderItem.OrderItemID];
            // With no scheduled entry the lookup runs with the default location ID; the Location
            // column reads the result through ?. so a null location gives an empty cell.
            Location = Projection<LocationProjection>.Instance[ScheduledOrderItem?.Info.LocationID ?? default];
         }
      }
   }
}
