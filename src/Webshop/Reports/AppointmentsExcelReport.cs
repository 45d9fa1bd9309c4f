/*
 * Builds a downloadable spreadsheet of tandem order items whose appointment falls within a given
 * date range. GetAppointments walks every order in the order projection. It keeps items that are
 * not canceled and are BaseTandemOrderItem, and wraps each in an Appointment row. It then keeps
 * only rows that have a scheduled appointment dated inside the range. CreateWorkbook turns those
 * rows into one sheet with a column per field, and Render shows a heading with a download button
 * fed by the base report's GetMimeContent.
 */
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.ExcelGenerator;
using ACL.MUI;
using ACL.NUI;
using BC;
using BC.Billing.Order;
using BC.OrderItems;
using NPOI.SS.UserModel;

namespace MainApp.Webshop.Reports
{
   class AppointmentsExcelReport : ExcelReport
   {
      private readonly DateRange dateRange;


      /// <summary>
      /// The same range both filters the rows in GetAppointments and labels the file name.
      /// </summary>
      public AppointmentsExcelReport(DateRange dateRange) => this.dateRange = dateRange;


      protected override string FileName => $"{BC.Webshop.Translation.BookingsWithAppointment} ({dateRange.GetRangeString()})";


      public ACL.UI.React.VNode Render()
      {
         return DOM.Row(
            DOM.H4(BC.Webshop.Translation.BookingsWithAppointment, Styles.MRAuto),
            DOM.Button(BC.Webshop.Translation.Download).WithContent(
               GetMimeContent));
      }


      protected override IWorkbook CreateWorkbook()
      {
         var gen = new ExcelGenerator();

         var sheet = gen.AddSheet(BC.Webshop.Translation.BookingsWithAppointment, GetAppointments());

         sheet.AddColumn(BC.Webshop.Translation.Location, a => a.Location.Info.Title);
         sheet.AddColumn(BC.Webshop.Translation.Date, a => EmptyIfDefault(a.ScheduledOrderItem.Info.Appointment.Date), new Style(14));
         // Joins the appointment's date and time into one value for the time-styled cell.
         sheet.AddColumn(BC.Webshop.Translation.Time, a => a.ScheduledOrderItem.Info.Appointment.Date.ToDateTime(a.ScheduledOrderItem.Info.Appointment.Time), new Style(20));
         // The as-cast yields null for item types other than BaseTandemOrderItem, so default
         // reaches EmptyIfDefault instead of an exception being thrown.
         sheet.AddColumn(BC.Webshop.Translation.DateOfExpiry, a => EmptyIfDefault((a.OrderItem.OrderItem as BaseTandemOrderItem)?.GetExpiry() ?? default), new Style(14));
         sheet.AddColumn(BC.Webshop.Translation.Name, a => a.Contact.FirstName + " " + a.Contact.LastName);
         sheet.AddColumn(BC.Webshop.Translation.Email, a => a.Contact.EMail);
         sheet.AddColumn(BC.Webshop.Translation.ReviewMailDisabled, a => a.IsBlockedEmailAddress ? "x" : "");
         sheet.AddColumn(BC.Webshop.Translation.PhoneNumber, a => a.Contact.Phone1);
         sheet.AddColumn(BC.Webshop.Translation.Product, a => a.Tandem.Text.ToString());
         sheet.AddColumn(BC.Webshop.Translation.CameraPackage, a => a.GetCamString());
         sheet.AddColumn(BC.Webshop.Translation.PaymentState, a => a.PaymentState);
         sheet.AddColumn(BC.Webshop.Translation.Gross, v => (double)v.Tandem.ValueInfo.Amount.GrossAmount, new Style(4));
         sheet.AddColumn(BC.Webshop.Translation.Net, v => (double)v.Tandem.ValueInfo.Amount.NetAmount, new Style(4));
         // Looks up the service voucher whose ticket this scheduled item used. Without a scheduled
         // item the default ID is passed. A missing voucher, or one whose item is not a
         // BaseTandemOrderItem, gives 0.
         sheet.AddColumn(BC.Webshop.Translation.VoucherPrice, b => (double)((Projection<OrderProjection>.Instance.GetServiceVoucherByUsedTicket(b.ScheduledOrderItem?.Info.OrderItemID ?? default)?.OrderItem as BaseTandemOrderItem)?.ValueInfo.Amount.GrossAmount ?? 0m), new Style(4));
         sheet.AddColumn(BC.Webshop.Translation.IncludedTax, v => (double)v.Tandem.ValueInfo.Amount.VatAmount, new Style(4));
         sheet.AddColumn(BC.Webshop.Translation.TaxRate, v => (double)v.Tandem.ValueInfo.Amount.VatPercent, new Style(10));
         sheet.AddColumn(BC.Webshop.Translation.Code, a => a.Tandem.GetCode());
         sheet.AddColumn("Tags", a => a.GetTags());
         sheet.AddColumn(BC.Webshop.Translation.Comment, a => a.GetAllComments());
         sheet.AddColumn(BC.Webshop.Translation.Reference, a => a.OrderItem.OrderItem.ExtKey);

         return gen.Generate();
      }

      private IEnumerable<Appointment> GetAppointments()
      {
         // The null check in the first appointment Where must stay ahead of the second one, whose
         // ! dereference depends on it. The range is tested against the appointment date, not the
         // order's submission date.
         return Projection<OrderProjection>.Instance.SelectMany(o => o.OrderItems
                                 .Where(i => !i.IsCanceled && i.OrderItem is BaseTandemOrderItem)
                                 .Select(i => new Appointment(o, i)))
                                 .Where(a => a.ScheduledOrderItem != null && a.ScheduledOrderItem.Info.Appointment != default)
                                 .Where(a => dateRange.IsInRange(a.ScheduledOrderItem!.Info.Appointment.Date));
      }
   }
}
