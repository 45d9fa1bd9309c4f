/*
 * Base for reports that produce one Excel workbook and hand it back as a downloadable .xlsx file.
 */
using ACL.Net;
using NPOI.SS.UserModel;

namespace MainApp.Manifest.Export.Reports;

abstract class ExcelReport : IExport {
    protected abstract string FileName { get; }
    protected abstract IWorkbook? CreateWorkbook();
    public virtual bool HasValidParameters => true;

    public object GetMimeContent() {
        // For example, "Foo Completion" becomes "foo_completion.xlsx".
        var fileName = FileName.ToLower().Replace(' ', '_') + ".xlsx";
        var mimeType = MimeTypeMapper.GetMimeType(fileName);
        var bytes = GetBytes();
        return new MimeContent(bytes, mimeType, fileName);
    }

    private byte[]? GetBytes() {
        var workbook = CreateWorkbook();
        // A subclass returning no workbook yields null content rather than an empty file.
        if (workbook == null)
            return null;
        using var stream = new MemoryStream();
        workbook.Write(stream, leaveOpen: false);
        return stream.ToArray();
    }
}
