/*
 * Builds a one-sheet Excel day list of tandem bookings for a chosen date. Render shows a date
 * picker and a download button wired to GetMimeContent. CreateWorkbook writes a title row and a
 * heading row, then takes hourly time slots from GetAppointments and lets PrintTimeSlot write each
 * slot below the previous one. Within a slot, bookings from one order form a group whose border
 * style depends on the row's place in the group. The selected Date is shared state read by both
 * the title and the booking filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ACL.ES;
using ACL.ExcelGenerator;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC.Manifest.Config;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Reports;

internal class TandemDayView : CustomFormatExcelReport
{
    /// <summary>
    /// Selected day; it defaults to today and decides both the sheet title and which bookings are
    /// listed.
    /// </summary>
    private readonly DateEditField Date;
    /// <summary>
    /// The file name carries today's date, not the selected Date value.
    /// </summary>
    protected override string FileName => $"{BC.Webshop.Translation.TandemDayView} ({Time.Today.ToShortDateString()})";

    public TandemDayView()
    {
        Date = new DateEditField(() => Time.Today, null);
    }

    public VNode Render()
    {
        return Row(
            H4(BC.Webshop.Translation.TandemDayView, Styles.MRAuto),
            Date.Render(BC.Webshop.Translation.Date).AndStyle(Styles.MRAuto),
            Button(BC.Webshop.Translation.Download).WithContent(GetMimeContent));
    }

    protected override IWorkbook CreateWorkbook()
    {
        XSSFWorkbook workbook = new XSSFWorkbook();
        ISheet sheet = workbook.CreateSheet();

        WorkbookStyles styles = new WorkbookStyles(workbook);
        IFont font = workbook.CreateFont();
        font.IsBold = true;
        font.FontHeightInPoints = 16;
        ICellStyle boldStyle = workbook.CreateCellStyle();
        boldStyle.SetFont(font);


        // The title sits in column 1 of row 0, leaving column 0 for the time column.
        ICell titleCell = WriteCell(sheet, 1, 0, Date.Value.ToShortDateString(), boldStyle);
        titleCell.Row.HeightInPoints = 20;


        int row = 1;
        int col = 0;

        WriteCell(sheet, col++, row, BC.Webshop.Translation.Time, styles.HeadingStyle);
        WriteCell(sheet, col++, row, BC.Webshop.Translation.FirstName, styles.HeadingStyle);
        WriteCell(sheet, col++, row, BC.Webshop.Translation.LastName, styles.HeadingStyle);
        WriteCell(sheet, col++, row, BC.Webshop.Translation.PhoneNumber, styles.HeadingStyle);
        WriteCell(sheet, col++, row, BC.Webshop.Translation.JumpAltitude, styles.HeadingStyle);
        WriteCell(sheet, col++, row, BC.Webshop.Translation.OutsideCamera, styles.HeadingStyle);
        WriteCell(sheet, col++, row, BC.Webshop.Translation.HandCamera, styles.HeadingStyle);
        WriteCell(sheet, col++, row, BC.Webshop.Translation.Comment, styles.HeadingStyle);
        ICell unpaidAmountCell = WriteCell(sheet, col++, row, BC.Webshop.Translation.Unpaid, styles.HeadingStyle);
        unpaidAmountCell.Row.HeightInPoints = 24;

        // Creates the row-0 cell above the last heading column (column 8), where nothing is
        // written.
        sheet.GetOrCreateCell(col - 1, 0);

        // Starting at 0 and adding 2 before each slot puts the first slot on row 2, right under
        // the headings, and leaves one empty row between slots; a slot ending on row 4 makes the
        // next start on row 6.
        row = 0;
        foreach(TimeSlot timeSlot in GetAppointments())
        {
            row += 2;
            PrintTimeSlot(sheet, timeSlot, styles, row, out row);
        }

        return workbook;
    }

    private void PrintTimeSlot(ISheet sheet, TimeSlot timeSlot, WorkbookStyles styles, int startRow, out int endRow)
    {
        // Set one above startRow because each booking increments first, so the first booking
        // shares startRow with the time label.
        endRow = startRow - 1;

        PrintRow(timeSlot.Time.ToShortTimeString(), 0, startRow, CustomFormatExcelReport.GroupPositionType.Top);
        foreach (TandemGroup group in timeSlot.Groups)
        {
            foreach ((Appointment appointment, int index) in group.Appointments.WithIndex())
            {
                // A lone booking gets SingleBooking; otherwise the first row is Top, the last is
                // Bottom and the rest are Middle.
                CustomFormatExcelReport.GroupPositionType posType = CustomFormatExcelReport.GroupPositionType.Middle;
                if (group.Appointments.Length == 1)
                    posType = CustomFormatExcelReport.GroupPositionType.SingleBooking;
                else if (index == 0)
                    posType = CustomFormatExcelReport.GroupPositionType.Top;
                else if (index == group.Appointments.Length - 1)
                    posType = CustomFormatExcelReport.GroupPositionType.Bottom;

                endRow++;
                int col = 1;
                bool isFirstOfGroup = posType is CustomFormatExcelReport.GroupPositionType.Top or CustomFormatExcelReport.GroupPositionType.SingleBooking;
                decimal unpaid = appointment.Order.UnpaidAmount;
                PrintRow(appointment.JumperContact.FirstName, col++, endRow, posType);
                PrintRow(appointment.JumperContact.LastName, col++, endRow, posType);
                // Phone and unpaid amount appear only on a group's first row, since a group is one
                // order.
                PrintRow(isFirstOfGroup ? appointment.Contact.Phone1 : null, col++, endRow, posType);

                Altitude altitude = appointment.Tandem.TandemInfo.Altitude;
                string? altitudeString = null;
                // Altitude is shown only when it differs from the configured default, in thousands
                // with at most one decimal: 4500 becomes "4.5k" and 4000 becomes "4k".
                if (altitude != Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitude)
                    altitudeString = $"{(altitude.Value / 1000M):0.#}k";
                PrintRow(altitudeString, col++, endRow, posType);

                var outsideCam = GetCamString(appointment, 'O');
                PrintRow(outsideCam, col++, endRow, posType, highlighted: outsideCam != null);
                PrintRow(GetCamString(appointment, 'H'), col++, endRow, posType);
                PrintRow(appointment.Tandem.Remarks, col++, endRow, posType);
                PrintRow(isFirstOfGroup && unpaid > decimal.Zero ? unpaid.ToCurrencyString() : null, col++, endRow, posType);
            }
        }

        // With more than one customer, the count goes into column 0 of the slot's last row. With
        // one customer endRow equals startRow, so only the time cell's style is replaced by the
        // single-booking style and its time text stays.
        int customers = timeSlot.Groups.Sum(g => g.Appointments.Length);
        if (customers > 1)
            PrintRow(customers.ToString(), 0, endRow, CustomFormatExcelReport.GroupPositionType.Bottom);
        else
            sheet.GetOrCreateCell(0, endRow).CellStyle = styles.GetBlankCellStyle(CustomFormatExcelReport.GroupPositionType.SingleBooking);


        // Writes one cell with the position-based style, or the highlighted one, and sets the row
        // height to 20 points.
        void PrintRow(string? value, int col, int row, CustomFormatExcelReport.GroupPositionType posType, bool highlighted = false)
        {
            ICellStyle cellStyle = highlighted ? styles.GetHighlightedCellStyle(posType) : styles.GetBlankCellStyle(posType);
            ICell cell = WriteCell(sheet, col, row, value, cellStyle);
            cell.Row.HeightInPoints = 20;
        }
    }

    private record TimeSlot(TimeOnly Time, TandemGroup[] Groups);
    private record TandemGroup(Appointment[] Appointments);

    /// <summary>
    /// Keeps non-canceled tandem items that have a scheduled appointment on Date. Slots are per
    /// hour, so 10:15 and 10:45 both fall in the 10:00 slot. Within a slot, items of the same order
    /// form one group, with larger groups first, and slots come in time order. GroupBy yields no
    /// empty groups, so every slot holds at least one booking.
    /// </summary>
    private IEnumerable<TimeSlot> GetAppointments()
    {
        return Projection<BC.Billing.Order.OrderProjection>.Instance
            .SelectMany(o => o.OrderItems
                .Where(i => !i.IsCanceled && i.OrderItem is BC.OrderItems.BaseTandemOrderItem)
                .Select(i => new Appointment(o, i)))
            .Where(a => a.ScheduledOrderItem != null && a.ScheduledOrderItem.Info.Appointment != default)
            .Where(a => Date.Value == a.ScheduledOrderItem!.Info.Appointment.Date)
            .GroupBy(a => a.ScheduledOrderItem!.Info.Appointment.Time.Hour)
            .Select(g => new TimeSlot(new TimeOnly(g.Key, 0),
                g.GroupBy(a => a.Order.OrderID)
                    .Select(b => new TandemGroup(b.ToArray()))
                    .OrderByDescending(tg => tg.Appointments.Length)
                    .ToArray()))
            .OrderBy(t => t.Time);
    }

    /// <summary>
    /// Splits the camera text on spaces and returns the first token that starts with firstChar,
    /// minus that letter: "O2 H1" with 'O' gives "2". A token that is only the letter comes back
    /// unchanged, and the result is null when no token matches.
    /// </summary>
    private static string? GetCamString(Appointment appointment, char firstChar)
    {
        string cam = appointment.GetCamString();

        string[] camStrings = cam.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string? camString = camStrings.FirstOrDefault(substring => substring.StartsWith(firstChar));
        if (camString?.Length > 1)
            camString = camString[1..];

        return camString;
    }
}
