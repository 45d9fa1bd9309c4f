/*
 * Builds an Excel sheet for the date chosen in the date field, with one block per course that has
 * bookings on that date. Render shows the date field next to a download button whose content comes
 * from GetMimeContent. CreateWorkbook takes the courses from GetAppointments and has PrintCourse
 * write them one below another. The row counter is threaded through PrintCourse's out parameter so
 * that blocks never overlap. GetAppointments reads the course projection for the selected date,
 * groups each course's bookings by order ID, and resolves each booking through the order
 * projection.
 */
using ACL.ExcelGenerator;
using BC.Webshop;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using NPOI.SS.UserModel;
using BorderStyle = NPOI.SS.UserModel.BorderStyle;
using NPOI.XSSF.UserModel;
using ACL.ES;
using ACL.UI.React;
using static ACL.MUI.DOM;
using static ACL.MUI.T;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop.Course;
using static ACL.NUI.Styles;

namespace MainApp.Webshop.Reports;

internal class CourseDayView : CustomFormatExcelReport {
    private readonly DateEditField Date;
    /// <summary>
    /// The date in the file name is today's date, not the date picked in Date.
    /// </summary>
    protected override string FileName => $"{Translation.CourseDayView} ({Time.Today.ToShortDateString()})";

    public CourseDayView() {
        // The field starts at today, so a download with no change gives today's courses.
        Date = new DateEditField(() => Time.Today);
    }
    
    public VNode Render() {
        return Row(
            H4(Translation.CourseDayView, MRAuto),
            Date.Render(Translation.Date).AndStyle(MRAuto),
            Button(Translation.Download).WithContent(GetMimeContent)
        );
    }

    /// <summary>
    /// All courses go on one sheet and share one WorkbookStyles, which holds the bordered body
    /// styles and the column heading style.
    /// </summary>
    protected override IWorkbook CreateWorkbook() {
        XSSFWorkbook book = new();
        ISheet sheet = book.CreateSheet();
        WorkbookStyles styles = new(book);
        int row = 0;
        foreach (Course course in GetAppointments()) {
            // endRow comes back as the last row written, and adding 2 leaves one empty row. For
            // example, a course starting at row 0 with three bookings uses rows 0 to 5, so the
            // next course starts at row 7.
            PrintCourse(sheet, course, styles, row, out row);
            row += 2;
        }
        return book;
    }

    /// <summary>
    /// Layout from startRow: the title row, then an empty row, then the column headings at startRow
    /// + 2, then one row per booking. Two new styles are added to the workbook on every call.
    /// </summary>
    private void PrintCourse(ISheet sheet, Course course, WorkbookStyles styles, int startRow, out int endRow) {
        (XSSFCellStyle headingStyle, XSSFFont headingFont) = styles.CreateFont();
        headingFont.IsBold = true;
        headingFont.FontHeightInPoints = 22.0;
        headingStyle.BorderBottom = BorderStyle.Thick;

        (XSSFCellStyle subHeadingStyle, XSSFFont subHeadingFont) = styles.CreateFont();
        subHeadingFont.IsBold = true;
        subHeadingFont.FontHeightInPoints = 16.0;
        subHeadingStyle.BorderBottom = BorderStyle.Thick;
        
        WriteCell(sheet, 0, startRow, course.Entry.CourseInfo.Title, headingStyle);
        WriteCell(sheet, 1, startRow, course.Entry.CourseInfo.StartDate.ToShortDateString(), subHeadingStyle);
        // The end date is only written when the course runs past its start day. Column 2 then
        // shows "- <latest date>", so the header reads as a date range.
        if (course.Entry.CourseInfo.DateTimes.Any(d => d.Date > course.Entry.CourseInfo.StartDate))
            WriteCell(sheet, 2, startRow,
                $"- {course.Entry.CourseInfo.DateTimes.Max().Date.ToShortDateString()}",
                subHeadingStyle);

        endRow = startRow + 2;
        int col = 0;
        WriteCell(sheet, col++, endRow, Translation.FirstName, styles.HeadingStyle);
        WriteCell(sheet, col++, endRow, Translation.LastName, styles.HeadingStyle);
        WriteCell(sheet, col++, endRow, Translation.Product, styles.HeadingStyle);
        WriteCell(sheet, col++, endRow, Translation.PhoneNumber, styles.HeadingStyle);
        WriteCell(sheet, col++, endRow, Translation.Confirmed, styles.HeadingStyle);
        WriteCell(sheet, col++, endRow, Translation.Paid, styles.HeadingStyle);
        WriteCell(sheet, col++, endRow, Translation.Unpaid, styles.HeadingStyle);
        ICell commentCell = WriteCell(sheet, col++, endRow, Translation.Comment, styles.HeadingStyle);
        commentCell.Row.HeightInPoints = 24;
        
        // After the eight headings col is 8, so col - 1 is the Comment column. This puts the
        // instructor label on the title row above the comments. A null style leaves that cell's
        // style unchanged.
        WriteCell(sheet, col - 1, startRow, $"{Translation.CourseInstructor}:", null).Row.HeightInPoints = 30;

        foreach (CourseGroup group in course.Groups)
            foreach ((CourseAppointment appointment, int index) in group.Appointments.WithIndex()) {
                // Picks which border style the row gets. A group of one is SingleBooking. A group
                // of three becomes Top, Middle, Bottom. A group of two becomes Top, Bottom.
                GroupPositionType posType = GroupPositionType.Middle;
                if (group.Appointments.Length == 1)
                    posType = GroupPositionType.SingleBooking;
                else if (index == 0)
                    posType = GroupPositionType.Top;
                else if (index == group.Appointments.Length - 1) posType = GroupPositionType.Bottom;

                col = 0;
                endRow += 1;
                // Every appointment in a group has the same order ID. Phone, paid and unpaid are
                // therefore printed only on the group's first row, so the order's amounts do not
                // repeat.
                bool isFirstOfGroup = posType is GroupPositionType.SingleBooking or GroupPositionType.Top;
                decimal paidAmount = appointment.Order.PaidAmount;
                decimal unpaidAmount = appointment.Order.UnpaidAmount;
                WriteCell(sheet, col++, endRow, appointment.Contact.FirstName,
                    styles.GetBlankCellStyle(posType));
                WriteCell(sheet, col++, endRow, appointment.Contact.LastName,
                    styles.GetBlankCellStyle(posType));
                // The Product cell is empty unless the order item is an AffJumpOrderItem.
                WriteCell(sheet, col++, endRow,
                    (appointment.OrderItem.OrderItem as AffJumpOrderItem)?.Text,
                    styles.GetBlankCellStyle(posType));
                WriteCell(sheet, col++, endRow, !isFirstOfGroup ? null : appointment.Contact.Phone1,
                    styles.GetBlankCellStyle(posType));
                // The Confirmed column gets no value, only the bordered style.
                WriteCell(sheet, col++, endRow, null, styles.GetBlankCellStyle(posType));
                // A zero or negative amount leaves the cell empty instead of printing it.
                WriteCell(sheet, col++, endRow, !isFirstOfGroup || paidAmount <= 0 ? null : paidAmount.ToCurrencyString(),
                    styles.GetBlankCellStyle(posType));
                WriteCell(sheet, col++, endRow, !isFirstOfGroup || unpaidAmount <= 0 ? null : unpaidAmount.ToCurrencyString(),
                    styles.GetBlankCellStyle(posType));
                ICell remarksCell = WriteCell(sheet, col++, endRow, appointment.OrderItem.OrderItem.Remarks,
                    styles.GetBlankCellStyle(posType));
                remarksCell.Row.HeightInPoints = 20;
            }
    }

    /// <summary>
    /// Groups holds one entry per distinct order ID among the course's bookings.
    /// </summary>
    private record Course(CourseProjection.CourseEntry Entry, CourseGroup[] Groups);

    private record CourseGroup(CourseAppointment[] Appointments);

    /// <summary>
    /// Pairs an order with one of its items. The Contact, Order and OrderItem members used above
    /// come from OrderItemReportBase.
    /// </summary>
    internal class CourseAppointment(OrderEntry orderEntry, OrderItemEntry orderItemEntry) : OrderItemReportBase(orderEntry, orderItemEntry);

    /// <summary>
    /// When the projection has nothing for the date, EmptyIfNull yields no courses, and the
    /// workbook keeps a single empty sheet. Groups is empty only when a course has no orders. A
    /// group whose lookups all fail stays in as an empty group and prints no rows.
    /// </summary>
    private IEnumerable<Course> GetAppointments() {
        return (Projection<CourseProjection>.Instance[Date.Value]?.Select(course => 
                new Course(course, course.Orders.GroupBy(o => o.OrderID)
                    .Select(g =>
                        new CourseGroup(g.Select(tuple => {
                                    OrderEntry? order = Projection<OrderProjection>.Instance[tuple.OrderID];
                                    OrderItemEntry? orderItem = Projection<OrderProjection>.Instance[tuple.OrderItemID];
                                    // A booking whose order or order item cannot be found is
                                    // dropped.
                                    if (order != null && orderItem != null)
                                        return new CourseAppointment(order, orderItem);
                                    else
                                        return null;
                                })
                                .WhereNotNull().ToArray())
                    ).ToArray()))
            .Where(c => c.Groups.Length != 0)).EmptyIfNull();
    }
}
