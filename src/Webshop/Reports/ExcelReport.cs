/*
 * Turns the workbook from CreateWorkbook into xlsx bytes, with null meaning there is nothing to
 * return. Before the workbook is written, the columns of each sheet get a fixed width.
 */
using System.IO;
using ACL.ExcelGenerator;
using ACL.MUI;
using NPOI.SS.UserModel;

namespace MainApp.Webshop.Reports;

internal abstract class ExcelReport : Report {
    protected abstract IWorkbook? CreateWorkbook();

    protected override string ResultingFileType => "xlsx";

    protected override byte[]? GetBytes() {
        IWorkbook? book = CreateWorkbook();
        if (book == null) return null;
        for (int si = 0; si < book.NumberOfSheets; si++) {
            ISheet sheet = book.GetSheetAt(si);
            // Only the first row decides how many columns are widened. A sheet with no row 0 is
            // left unchanged.
            short cells = sheet.GetRow(0)?.LastCellNum ?? 0;
            // NPOI counts width in 1/256 of a character, so 6000 is about 23 characters.
            for (int i = 0; i < cells; i++) sheet.SetColumnWidth(i, 6000);
        }

        using MemoryStream stream = new();
        book.Write(stream, false);
        // MemoryStream.ToArray still returns the data after the stream has been closed.
        return stream.ToArray();
    }

    protected static CellValue EmptyIfDefault(DateOnly date) {
        // An unset date becomes an empty cell. Other dates become midnight of that day.
        if (date == default) return string.Empty;
        return date.ToDateTime(default);
    }
}
