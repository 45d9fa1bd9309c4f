/*
 * Provides helpers for reports that place each cell themselves. WriteCell writes one value at a
 * column and row. WorkbookStyles builds, once per workbook, the styles those cells use.
 * GroupPositionType tells a row's place within a group of related rows, which selects borders that
 * draw each group as one box.
 */
using ACL.ExcelGenerator;
using BC;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace MainApp.Webshop.Reports;

internal abstract class CustomFormatExcelReport : ExcelReport {
    /// <summary>
    /// Takes the column before the row. A null style keeps whatever style the cell already has. The
    /// cell is returned so callers can reach its row.
    /// </summary>
    protected static ICell WriteCell(ISheet sheet, int col, int row, string? value, ICellStyle? style = null) {
        ICell cell = sheet.GetOrCreateCell(col, row);
        cell.SetCellValue(value);
        if (style != null)
            cell.CellStyle = style;
        return cell;
    }

    /// <summary>
    /// Styles and fonts are created in the given workbook and are only meant for that workbook's
    /// cells.
    /// </summary>
    protected class WorkbookStyles {
        private readonly Dictionary<GroupPositionType, ICellStyle> BlankCellStyles = new();
        private readonly Dictionary<GroupPositionType, ICellStyle> HighlightedCellStyles = new();
        private readonly XSSFWorkbook Workbook;
        public ICellStyle HeadingStyle;

        public ICellStyle GetBlankCellStyle(GroupPositionType posType) {
            // The constructor fills both dictionaries for every GroupPositionType value, so these
            // lookups find an entry for any position.
            return BlankCellStyles[posType];
        }

        public ICellStyle GetHighlightedCellStyle(GroupPositionType posType) {
            return HighlightedCellStyles[posType];
        }

        public WorkbookStyles(XSSFWorkbook workbook) {
            Workbook = workbook;
            // Each position gets a 16-point font shared by two styles. One is plain and the other
            // has a solid 25% grey fill. That makes eight body styles for the four positions.
            foreach (GroupPositionType posType in Enum.GetValues<GroupPositionType>()) {
                IFont font = workbook.CreateFont();
                font.FontHeightInPoints = 16.0;
                XSSFCellStyle blankStyle = CreateCellStyle();
                SetStyleBorders(blankStyle, posType);
                blankStyle.SetFont(font);
                BlankCellStyles[posType] = blankStyle;

                XSSFCellStyle highlightStyle = CreateCellStyle();
                SetStyleBorders(highlightStyle, posType);
                highlightStyle.SetFont(font);
                highlightStyle.SetFillForegroundColor(new XSSFColor(IndexedColors.Grey25Percent));
                highlightStyle.FillPattern = FillPattern.SolidForeground;
                HighlightedCellStyles[posType] = highlightStyle;
            }

            (ICellStyle headingStyle, XSSFFont headingFont) = CreateFont();
            // Column headings are bold at 18 points, with thin top, left and right borders and a
            // thick bottom border.
            HeadingStyle = headingStyle;
            headingFont.IsBold = true;
            headingFont.FontHeightInPoints = 18.0;
            HeadingStyle.BorderTop = HeadingStyle.BorderRight = HeadingStyle.BorderLeft = BorderStyle.Thin;
            HeadingStyle.BorderBottom = BorderStyle.Thick;
        }

        /// <summary>
        /// Left and right borders are always thin. Top is drawn only on a group's first row and
        /// bottom only on its last, so a multi-row group shows no lines between its rows.
        /// SingleBooking gets all four borders.
        /// </summary>
        private static void SetStyleBorders(ICellStyle style, GroupPositionType posType) {
            const BorderStyle borderType = BorderStyle.Thin;
            style.BorderLeft = borderType;
            style.BorderRight = borderType;
            if (posType is GroupPositionType.SingleBooking or GroupPositionType.Top)
                style.BorderTop = borderType;
            if (posType is GroupPositionType.SingleBooking or GroupPositionType.Bottom)
                style.BorderBottom = borderType;
        }

        public XSSFCellStyle CreateCellStyle() {
            // The cast holds because Workbook is an XSSFWorkbook.
            return (XSSFCellStyle)Workbook.CreateCellStyle();
        }

        /// <summary>
        /// Each call creates a new style with its own new font. Callers change the returned font
        /// afterwards, and the style uses it because the font is already set on it.
        /// </summary>
        public (XSSFCellStyle, XSSFFont) CreateFont() {
            XSSFCellStyle style = CreateCellStyle();
            XSSFFont font = (XSSFFont)Workbook.CreateFont();
            style.SetFont(font);
            return (style, font);
        }
    }

    protected enum GroupPositionType {
        SingleBooking,
        Top,
        Middle,
        Bottom
    }
}
