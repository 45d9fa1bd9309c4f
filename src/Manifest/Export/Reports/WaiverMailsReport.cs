using BC;
using BC.Manifest.SchoolTandem;
using BC.Person;
using ACL.ES;
using ACL.ExcelGenerator;
using ACL.MUI;
using NPOI.SS.UserModel;

namespace MainApp.Manifest.Export.Reports;

/// <summary>
/// Exports the contact details of tandem waiver entries whose reservation date falls in the given
/// range.
/// </summary>
class WaiverMailsReport(DateFilter dateRange) : ExcelReport {
    protected override string FileName => "mails report";

    protected override IWorkbook? CreateWorkbook() {
        var workbook = new ExcelGenerator();
        var tandemEntries =
            Projection<SchoolTandemProjection>.Instance.Where(w => dateRange.IsInRange(w.WaiverEntry.ReservationDate));
        // The sheet is named with the email address label, and its first column holds the address
        // for each entry.
        var sheet = workbook.AddSheet(T.EmailAddress, tandemEntries);
        sheet.AddColumn(T.EmailAddress, tandemEntry => tandemEntry.WaiverEntry.EMail);
        sheet.AddColumn(T.FirstName, tandemEntry => tandemEntry.WaiverEntry.FirstName);
        sheet.AddColumn(T.LastName, tandemEntry => tandemEntry.WaiverEntry.LastName);
        // The reservation date is written as short date text rather than a date cell.
        sheet.AddColumn(Tr.Date, tandemEntry => tandemEntry.WaiverEntry.ReservationDate.ToShortDateString());
        return workbook.Generate();
    }
}
