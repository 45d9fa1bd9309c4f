/*
 * Gathers the backend reports into one column of cards. A single DateRange instance is passed to
 * six of the reports, so the range picked in the header that RenderHeader draws drives all of
 * them. The two day views are built without it. Render also places the node returned by
 * InvoiceSaver.SaveAllNewPdfs after the cards.
 */
using System.Linq;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;
using MainApp.Webshop.Invoice;
using MainApp.Webshop.Reports;

namespace MainApp.Webshop.Controller.Backend;

internal class ReportController
{
	private readonly DateRange DateRange = new DateRange();
    readonly AppointmentsExcelReport Appointments;
    readonly VouchersExcelReport Vouchers;
    readonly BookingsExcelReport Bookings;
    readonly UnscheduledBookingsExcelReport UnscheduledBookings;
    readonly PaymentExcelReport PaymentExcelReport;
    readonly InvoiceReport InvoiceReports;
    readonly TandemDayView TandemDayView = new TandemDayView();
    readonly CourseDayView CourseDayView;

    public ReportController()
    {
        Appointments = new AppointmentsExcelReport(DateRange);
        Vouchers = new VouchersExcelReport(DateRange);
        Bookings = new BookingsExcelReport(DateRange);
        UnscheduledBookings = new UnscheduledBookingsExcelReport(DateRange);
        PaymentExcelReport = new PaymentExcelReport(DateRange);
        InvoiceReports = new InvoiceReport(DateRange);
        TandemDayView = new TandemDayView();
        CourseDayView = new CourseDayView();
    }

	public VNode Render()	
	{
		// The order here is the display order from top to bottom.
		var itemNodes = new VNode[]{
    		Appointments.Render(),
            UnscheduledBookings.Render(),
            Vouchers.Render(),
            Bookings.Render(),
            PaymentExcelReport.Render(),
            InvoiceReports.Render(),
            TandemDayView.Render(),
            CourseDayView.Render()
		};
		// Each report node gets the same card styling before it goes into the column.
		return DOM.Col(ACL.NUI.Styles.WFit & ACL.NUI.Styles.MT2,
			DOM.Fragment(itemNodes.Select(r => r.AndStyle(BasicStyles.CardChild & ACL.NUI.Styles.ItemsBaseline & ACL.NUI.Styles.WFull & ACL.NUI.Styles.PX2 & ACL.NUI.Styles.PY1 & ACL.NUI.Styles.ML2))), 
            InvoiceSaver.SaveAllNewPdfs()
		);
	}

    public VNode RenderHeader() => DateRange.Render();
}
