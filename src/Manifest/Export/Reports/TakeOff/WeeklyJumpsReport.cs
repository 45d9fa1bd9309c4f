/*
 * Builds a weekly Excel workbook of jump counts. It makes one sheet per day of the selected week,
 * listing each load's jumps by category, plus a summary sheet that is placed first. CreateWorkbook
 * walks the dates of the DateFilter; for each date, CreateDay adds a sheet to the shared
 * ExcelGenerator and returns that day's summed JumpNumbers, which are then added up into a week
 * total. GetNumbersForSheet sorts each jump of a load into the JumpNumbers counters, and
 * AddJumpColumns gives the day and summary sheets the same column order. After generation, labels
 * for the calendar week, the date range and several sums are written straight into the first
 * sheet's cells.
 */
using ACL.ES;
using ACL.ExcelGenerator;
using ACL.Sys;
using ACL.Units;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Ticket;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using ACL.MUI.Form;
using ACL.UI.React;
using NPOI.SS.UserModel;
using Style = ACL.ExcelGenerator.Style;
using Table = ACL.ExcelGenerator.Table;

namespace MainApp.Manifest.Export.Reports.TakeOff;

internal class WeeklyJumpsReport : ExcelReport
{
    /// <summary>
    /// Week-mode filter whose range drives the file name, the dates iterated in CreateWorkbook and
    /// the week and date header cells.
    /// </summary>
    private readonly DateFilter DateRange                           = new(DateFilter.RangeMode.Week);
    protected override       string     FileName                    => $"Weekly Report {DateRange.GetRangeString()}";
    /// <summary>
    /// Valid only when the range spans exactly seven days, e.g. a Monday start needs the following
    /// Sunday as end.
    /// </summary>
    public override          bool       HasValidParameters          => DateRange.FilterFrom.Value.AddDays(6) == DateRange.FilterTo.Value;

    public VNode RenderFilter() => DateRange.RenderInputs();

    /// <inheritdoc />
    protected override IWorkbook CreateWorkbook()
    {
        WorkbookStyles              styles = WorkbookStyles.GetStyles();
        // Pairs the culture-dependent weekday name with that day's total, which is null for a day
        // without loads.
        List<(string, JumpNumbers?)> days  = new();
        ExcelGenerator              generator = new();
        foreach (DateOnly date in DateRange.GetDatesInRange())
        {
            // CreateDay appends the day sheet as a side effect, so day sheets follow date order.
            days.Add((date.ToString("dddd"), CreateDay(generator, date, styles)));
        }

        // The seed is null and + returns the non-null operand unchanged, so empty days are
        // skipped; total stays null only when no day had a load, and with loads on a single day it
        // is that day's own instance.
        JumpNumbers? total = days.Select(d => d.Item2).Aggregate<JumpNumbers?, JumpNumbers?>(null, (acc, curr) => acc + curr);
        days.Add(("Gesamt", total));
        // The row offset of 2 keeps the table below row 0, where the week and date cells are
        // written after Generate.
        Sheet<(string Day, JumpNumbers? Total)> sheet = generator.AddSheet("Gesamt", days, rowOffset: 2, addHeaderRow: false, FormatDayTable);
        sheet.AddColumn("", t => t.Day, styles.BoldLeftAlign);
        // A day without loads shows 0 here, while its jump columns fall back to a fresh all-zero
        // JumpNumbers whose LoadCount of 1 is never displayed.
        sheet.AddColumn("Loads", t => t.Total?.LoadCount ?? 0, styles.Center);
        AddJumpColumns(sheet, t => t.Total ?? new JumpNumbers(), styles);
        // AddSheet appended the summary after the day sheets; moving it to index 0 is what makes
        // GetSheetAt(0) below return it.
        generator.Sheets.Remove(sheet);
        generator.Sheets.Insert(0, sheet);
        IWorkbook workbook                                                                          = generator.Generate();
        ISheet    basicInfoSheet                                                                    = workbook.GetSheetAt(0);
        // GetOrCreateCell takes the column first and the row second, as the rowIndex calls below
        // show, so these six cells fill row 0.
        basicInfoSheet.GetOrCreateCell(0, 0).SetCellValue("KW:");
        // Week number under FirstFourDayWeek, where week 1 is the first week holding at least four
        // days of the new year.
        basicInfoSheet.GetOrCreateCell(1, 0).SetCellValue(DateRange.GetWeekInYear(CalendarWeekRule.FirstFourDayWeek));

        basicInfoSheet.GetOrCreateCell(2, 0).SetCellValue("vom:");
        basicInfoSheet.GetOrCreateCell(3, 0).SetCellValue(DateRange.FilterFrom.Value.ToShortDateString());

        basicInfoSheet.GetOrCreateCell(4, 0).SetCellValue("bis:");
        basicInfoSheet.GetOrCreateCell(5, 0).SetCellValue(DateRange.FilterTo.Value.ToShortDateString());

        // days.Count already includes the total row; with seven days this gives 8 + 4 = 12,
        // leaving gap rows under the table that starts at offset 2.
        int rowIndex = days.Count + 4;
        // A week without any loads leaves total null; the zero object lets the sums below be
        // written without null checks.
        total ??= new JumpNumbers();
        basicInfoSheet.GetOrCreateCell(0, rowIndex).SetCellValue("Summe 4000m f. Rg. eV");
        // Load-organizer jumps are added to the 4000m license jumps here.
        basicInfoSheet.GetOrCreateCell(2, rowIndex++).SetCellValue(total.Lizenz4000 + total.LO);
        basicInfoSheet.GetOrCreateCell(0, rowIndex).SetCellValue("Summe 2000m f. Rg. eV");
        basicInfoSheet.GetOrCreateCell(2, rowIndex++).SetCellValue(total.Lizenz2000);
        basicInfoSheet.GetOrCreateCell(0, rowIndex).SetCellValue("Summe AFF 1-3 Rg. eV");
        // Integer division: 7 AFF I-III jumps give 2.
        basicInfoSheet.GetOrCreateCell(2, rowIndex++).SetCellValue(total.AFF_1_3 / 3);
        basicInfoSheet.GetOrCreateCell(0, rowIndex).SetCellValue("Summe AFF 4-7 Rg. eV");
        // Integer division again: 5 AFF IV-VII jumps give 2.
        basicInfoSheet.GetOrCreateCell(2, rowIndex++).SetCellValue(total.AFF_4_7 / 2);
        basicInfoSheet.GetOrCreateCell(0, rowIndex).SetCellValue("Summe A 99,-");
        basicInfoSheet.GetOrCreateCell(2, rowIndex++).SetCellValue(total.A65);

        foreach (ISheet workbookSheet in workbook)
        {
            // Applies to every sheet, both the day sheets and the summary.
            workbookSheet.PrintSetup.Landscape = true;
        }



        return workbook;
    }

    /// <summary>
    /// Given a date, the function first retrieves the load sheets, orders them by their starting time, and projects each loadSheet to a tuple with the load number and its corresponding jump numbers.
    /// A sheet for the day is created using the generated data, applying styles and calculating the sum for the day.
    /// </summary>
    /// <param name="generator">The Excel generator to use for creating the day sheet</param>
    /// <param name="date">The date for which the sheet is created</param>
    /// <param name="styles">The styles to use for formatting the sheet</param>
    /// <returns>The sum of all jumps for that day</returns>
    private JumpNumbers? CreateDay(ExcelGenerator generator, DateOnly date, WorkbookStyles styles)
    {
        (string LoadNo, JumpNumbers Numbers)[] rows = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(date)
                                                                                        .OrderBy(l => l.ProjectedStartTime).Select(l => (l.EffectiveCode, GetNumbersForSheet(l)))
                                                                                        .ToArray();

        // Excel does not allow '/' in sheet names, and the culture's short date may contain it.
        Sheet<(string LoadNo, JumpNumbers Numbers)> sheet = generator.AddSheet($"{date:ddd} {date.ToShortDateString()}".Replace('/', '_'), rows, addHeaderRow: false, addCellFormatting: FormatDayTable);
        sheet.AddColumn("Load-Nr.", t => t.LoadNo, styles.Center);
        AddJumpColumns(sheet, t => t.Numbers, styles);
        sheet.AddColumn("Summe", t => t.Numbers.NumberOfJumpers, styles.BoldRightAlign);

        // Null when the day has no loads; otherwise each row contributes a LoadCount of 1, so the
        // result's LoadCount equals the number of loads.
        return rows.Select(t => t.Numbers).Aggregate<JumpNumbers, JumpNumbers?>(null, (acc, curr) => acc + curr);

    }

    /// <summary>
    /// Sets the column widths for the day sheet
    /// </summary>
    /// <param name="sheet">The sheet to manipulate</param>
    /// <param name="table">A reference to the table the function works on</param>
    private void FormatDayTable(ISheet sheet, Table table)
    {
        for (int i = 0; i < table.ColumnCount; i++)
        {
            // NPOI widths are in 1/256 of a character, so 3000 is about 11.7 characters; this also
            // formats the summary sheet, since CreateWorkbook passes it there too.
            sheet.SetColumnWidth(i + table.ColumnOffset, 3000);
        }
    }

    /// <summary>
    /// Sets the jump numbers for the sheet
    /// </summary>
    /// <typeparam name="T">A generic type, used for rows with functions</typeparam>
    /// <param name="sheet">The excel sheet the columns will be applied to</param>
    /// <param name="getNumbers">A function to retrieve the jump numbers of a row</param>
    /// <param name="styles">The workbook styles to use for the cells</param>
    private void AddJumpColumns<T>(Sheet<T> sheet, Func<T, JumpNumbers> getNumbers, WorkbookStyles styles)
    {
        // The order here sets the column order for both day and summary sheets; getNumbers is
        // called again for each cell. The "AFF I-VII" column shows only jumps whose product name
        // contains "kurs".
        sheet.AddColumn("4000m", t => getNumbers(t).Lizenz4000, styles.Center);
        sheet.AddColumn("AFF I-VII", t => getNumbers(t).AFF, styles.Center);
        sheet.AddColumn("AK", t => getNumbers(t).AK, styles.Center);
        sheet.AddColumn("Staff", t => getNumbers(t).Staff, styles.Center);
        sheet.AddColumn("2000m", t => getNumbers(t).Lizenz2000, styles.Center);
        sheet.AddColumn("AFF I-III RJ", t => getNumbers(t).AFF_1_3, styles.Center);
        sheet.AddColumn("AFF IV-VII RJ", t => getNumbers(t).AFF_4_7, styles.Center);
        sheet.AddColumn("A 99,-", t => getNumbers(t).A65, styles.Center);
        sheet.AddColumn("LO", t => getNumbers(t).LO, styles.Center);
        sheet.AddColumn("TD 2500", t => getNumbers(t).Tandem2500, styles.Center);
        sheet.AddColumn("TD 4000", t => getNumbers(t).Tandem4000, styles.Center);
        sheet.AddColumn("Vd", t => getNumbers(t).TandemVideo, styles.Center);
        sheet.AddColumn("HC", t => getNumbers(t).TandemHC, styles.Center);
    }

    /// <summary>
    /// Counts the jumps of a load sheet by their category.
    /// </summary>
    /// <param name="load">The load sheet whose jumps are counted</param>
    /// <returns>The jump numbers of the load</returns>
    private JumpNumbers GetNumbersForSheet(LoadSheetEntry load)
    {
        JumpNumbers result = new();
        foreach (IJump jump in load.Jumps)
        {
            // Altitudes are compared in meters and only an exact 4000 counts as the high class, so
            // 3999 or 4200 land in Lizenz2000 or Tandem2500.
            decimal altitude = jump.JumpAltitude.ConvertUnit(AltitudeUnit.Meter).Value;

            // License jumps add the jump's needed slots, whereas the LO, Staff and tandem counters
            // add 1 per jump.
            void CountLicenseJump()
            {
                if (altitude == 4000) result.Lizenz4000 += jump.GetNeededSlots();
                else result.Lizenz2000 += jump.GetNeededSlots();
            }

            if (jump is SportJumpInfo sportJump)
            {
                // Load organizer is tested before any other discount, so a load organizer is never
                // counted as Staff.
                if (sportJump.Discount == SportjumperDiscountType.LoadOrganizer) result.LO += 1;
                else if (sportJump.Discount != SportjumperDiscountType.None) result.Staff += 1;
                else CountLicenseJump();
            }
            else if (jump is TandemJumpInfo tandemJump)
            {
                if (altitude == 4000) result.Tandem4000 += 1;
                else result.Tandem2500 += 1;
                // The two camera checks are independent, so one tandem can raise both TandemVideo
                // and TandemHC.
                if (tandemJump.CameraPackageInfo.OutsideCamera.HasAny()) result.TandemVideo += 1;
                if (tandemJump.CameraPackageInfo.HandCamera.HasAny()) result.TandemHC += 1;
            }
            else if (jump is AffJumpInfo affJump)
            {
                // Looks up the used ticket's product name by load id and jump id; any missing step
                // gives null.
                LocalizableString? productName = Projection<TicketProjection>.Instance[load.LoadSheetID]?.Jumps
                                                                                  .FirstOrDefault(j => j.Jump.JumpID == affJump.JumpID)?.UsedTicket?.AdditionalInfo.Name;

                // True if any localized value contains the text, ignoring case; a null name or
                // value gives false.
                bool ProductContains(string value) => productName?.Any(l => l.Value?.Contains(value, StringComparison.OrdinalIgnoreCase) ?? false) ?? false;

                // Order matters: a name containing "automatikkurs" also contains "kurs", but this
                // earlier check puts it in AK rather than AFF.
                if (ProductContains("automatikkurs")) result.AK += affJump.GetNeededSlots();
                else if (ProductContains("ak65") || ProductContains("ak99")) result.A65 += affJump.GetNeededSlots();
                else
                {
                    // 1-based position of the matching AFF definition; when none matches,
                    // FirstOrDefault yields a default tuple with Level 0.
                    int level = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions
                                                            .Select((definition, index) => (Level: index + 1, Definition: definition))
                                                            .FirstOrDefault(t => t.Definition.FullName == affJump.FullName).Level;

                    // Unknown levels (0) and levels above 7 are counted as license jumps by
                    // altitude; "kurs" products go to AFF whatever their level.
                    if (level < 1 || level > 7) CountLicenseJump();
                    else if (ProductContains("kurs")) result.AFF += affJump.GetNeededSlots();
                    else if (level < 4) result.AFF_1_3 += affJump.GetNeededSlots();
                    else result.AFF_4_7 += affJump.GetNeededSlots();
                }
            }
            else if (jump is TeamJumpInfo or SpecialtyJumpInfo or TandemInstructorTrainingJumpInfo)
            {
                // Jump types not matched by any branch add nothing to the counters.
                CountLicenseJump();
            }
        }

        return result;
    }

    /// <summary>
    /// A nested record to define the workbook styles.
    /// </summary>
    private record WorkbookStyles(Style BoldLeftAlign, Style Center, Style BoldRightAlign)
    {
        /// <summary>
        /// Collects the required styles for the workbook
        /// </summary>
        /// <returns>The filled <see cref="WorkbookStyles"/> instance</returns>
        public static WorkbookStyles GetStyles()
        {
            // Each Style wraps a factory that builds its ICellStyle from the workbook passed in;
            // all three set only alignment and borders, with no font changes.
            Style boldLeftAlign = new(styler: wb =>
                                                  {
                                                      ICellStyle style = wb.CreateCellStyle();
                                                      style.Alignment = HorizontalAlignment.Left;
                                                      SetBorders(style);
                                                      return style;
                                                  });
            Style center = new(styler: wb =>
                                       {
                                           ICellStyle style = wb.CreateCellStyle();
                                           style.Alignment = HorizontalAlignment.Center;
                                           SetBorders(style);
                                           return style;
                                       });
            Style BoldRightAlign = new(styler: wb =>
                                               {
                                                   ICellStyle style = wb.CreateCellStyle();
                                                   style.Alignment = HorizontalAlignment.Right;
                                                   SetBorders(style);
                                                   return style;
                                               }
                                      );
            return new WorkbookStyles(boldLeftAlign, center, BoldRightAlign);
        }

        /// <summary>
        /// Small helper to set borders for a cell style.
        /// </summary>
        /// <param name="style">The <see cref="ICellStyle"/> instance to set the style for</param>
        private static void SetBorders(ICellStyle style)
        {
            // Medium borders on all four sides, shared by all three styles.
            style.BorderBottom = BorderStyle.Medium;
            style.BorderLeft   = BorderStyle.Medium;
            style.BorderRight  = BorderStyle.Medium;
            style.BorderTop    = BorderStyle.Medium;
            
        }
    }

    /// <summary>
    /// A nested class to hold the data needed for jumps.
    /// </summary>
    private class JumpNumbers
    {
        public int LoadCount { get; set; }
        public int Lizenz4000 { get; set; }
        public int AFF { get; set; }
        public int AK { get; set; }
        public int Staff { get; set; }
        public int Lizenz2000 { get; set; }
        public int AFF_1_3 { get; set; }
        public int AFF_4_7 { get; set; }
        public int A65 { get; set; }
        public int LO { get; set; }
        public int Tandem2500 { get; set; }
        public int Tandem4000 { get; set; }
        public int TandemVideo { get; set; }
        public int TandemHC { get; set; }

        public JumpNumbers()
        {
            // Every new instance counts as one load, so adding the per-load instances yields the
            // number of loads.
            LoadCount = 1;
        }

        /// <summary>
        /// Tandems count twice and video once, while TandemHC and LoadCount are left out; e.g. 3
        /// license jumps plus one Tandem4000 with video and hand camera give 3 + 2 + 1 = 6.
        /// </summary>
        public int NumberOfJumpers => Lizenz4000 + AFF + AK + Staff + Lizenz2000 + AFF_1_3 + AFF_4_7 + A65 + LO + Tandem2500 * 2 + Tandem4000 * 2 + TandemVideo;

        /// <summary>
        /// These attributes tell nullable analysis that the result is non-null whenever either
        /// operand is non-null.
        /// </summary>
        [return: NotNullIfNotNull(nameof(left))]
        [return: NotNullIfNotNull(nameof(right))]
        public static JumpNumbers? operator +( JumpNumbers? left, JumpNumbers? right)
        {
            // With one null operand, the other operand itself is returned rather than a copy, so
            // later changes to the result would affect it.
            if (left == null || right == null) return left ?? right;
            return new JumpNumbers
                   {
                       LoadCount  = left.LoadCount + right.LoadCount,
                       Lizenz4000 = left.Lizenz4000 + right.Lizenz4000,
                       AFF        = left.AFF + right.AFF,
                       AK         = left.AK + right.AK,
                       Staff      = left.Staff + right.Staff,
                       Lizenz2000 = left.Lizenz2000 + right.Lizenz2000,
                       AFF_1_3    = left.AFF_1_3 + right.AFF_1_3,
                       AFF_4_7    = left.AFF_4_7 + right.AFF_4_7,
                       A65        = left.A65 + right.A65,
                       LO         = left.LO + right.LO,
                       Tandem2500 = left.Tandem2500 + right.Tandem2500,
                       Tandem4000 = left.Tandem4000 + right.Tandem4000,
                       TandemVideo= left.TandemVideo + right.TandemVideo,
                       TandemHC   = left.TandemHC + right.TandemHC
                   };
        }
    }
}
