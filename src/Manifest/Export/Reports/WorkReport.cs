/*
 * Builds an Excel workbook that summarizes each person's work over a date range. CreateWorkbook
 * folds every day entry in the range into one WorkSummary per person from the work projection, and
 * keeps only people with some counted work. Rows are sorted by last name, then first name. Columns
 * are names, optional nickname and pilot counts, tandem and external camera counts split by photo
 * and video, and AFF and tandem instructor training levels taken from the jump types config. A
 * sheet callback adds a row of SUM formulas below the table.
 */
using ACL;
using ACL.ES;
using ACL.ExcelGenerator;
using ACL.MUI;
using ACL.Sys;
using BC;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.Manifest.Work;
using BC.Person;
using NPOI.SS.UserModel;
using Style = ACL.ExcelGenerator.Style;

namespace MainApp.Manifest.Export.Reports;

internal class WorkReport(DateFilter dateRange) : ExcelReport
{
    protected override string FileName => "WorkReport " + dateRange.GetRangeString();

    public bool ShowNickname { get; set; }
    public bool ShowPilot { get; set; }

    protected override IWorkbook CreateWorkbook()
    {
        var workList = new List<WorkSummary>();
        foreach (var personWork in Projection<WorkProjection>.Instance)
        {
            var summary = new WorkSummary(personWork.PersonID);
            // Days with no entry for this person give null and are dropped before folding.
            var monthWork = dateRange.GetDatesInRange().Select(d => personWork[d]).WhereNotNull();
            foreach (var dayEntry in monthWork) summary.Apply(dayEntry);
            // Any ignores Total, so a person with only a payment total and no counted work is left
            // out.
            if (summary.Any) workList.Add(summary);
        }

        var groupStartStyle = new Style(null, wb =>
        {
            var cs = wb.CreateCellStyle();
            cs.BorderLeft = BorderStyle.Thick;
            return cs;
        });

        var photo = new InternationalString("P", "F");
        var video = new InternationalString("V", "V");
        var jumpTypesConfig = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig;

        var excelGenerator = new ExcelGenerator();
        var sheet = excelGenerator.AddSheet("work report", workList.OrderBy(w => w.Person?.Info.LastName).ThenBy(w => w.Person?.Info.FirstName), configureSheet: (sheet, table) =>
        {
            // Summing starts after the first and last name columns, plus the nickname column if it
            // is shown, so the pilot column is totalled too. The "Total" label goes into the
            // column just before the first summed one.
            var col = table.ColumnOffset + 2 + (ShowNickname ? 1 : 0);
            // The formula sums from RowOffset+1 to two rows above the totals row. For example,
            // RowOffset 0 and RowCount 5 put the totals in row 7 and sum rows 1 to 5.
            var row = table.RowOffset + 2 + table.RowCount;
            sheet.GetOrCreateCell(col - 1, row).SetCellValue(Tr.Total);

            while (col <= table.ColumnCount + table.ColumnOffset)
            {
                var cell = sheet.GetOrCreateCell(col, row);
                cell.SetCellFormula(
                    $"SUM({ExcelGenerator.GetCellName(table.RowOffset + 1, col)}:{ExcelGenerator.GetCellName(row - 2, col)})");
                col++;
            }
        });

        sheet.AddColumn(T.FirstName, w => w.PInfo == null ? "[removed]" : w.PInfo.FirstName);
        sheet.AddColumn(T.LastName, w => w.PInfo == null ? "[removed]" : w.PInfo.LastName);
        if (ShowNickname) sheet.AddColumn(Tr.NickName, w => w.PInfo == null ? "[removed]" : w.PInfo.Nickname);
        if (ShowPilot) sheet.AddColumn(Tr.Pilot, w => w.PilotWorkCount);

        // groupStartStyle draws a thick left border at the first column of each group.
        sheet.AddColumn("T", w => w.TandemInstructor.None, groupStartStyle);
        sheet.AddColumn($"HC {photo}", w => w.TandemInstructor.Photo);
        sheet.AddColumn($"HC {video}", w => w.TandemInstructor.Video);
        sheet.AddColumn($"HC {photo}+{video}", w => w.TandemInstructor.Both);

        sheet.AddColumn("Ext (Sum)", w => w.ExternalVideo.None, groupStartStyle);
        sheet.AddColumn($"{photo}", w => w.ExternalVideo.Photo);
        sheet.AddColumn($"{video}", w => w.ExternalVideo.Video);
        sheet.AddColumn($"{photo}+{video}", w => w.ExternalVideo.Both);

        // This sum column is always added and counts every recorded AFF level, including levels
        // missing from AffDefinitions. Each single-level column appears only when AddSummaryColumn
        // finds work for it.
        sheet.AddColumn($"{Tr.Aff} (Sum)", w => w.AffLevels.Values.Sum(), groupStartStyle);
        foreach (var affLevel in jumpTypesConfig.AffDefinitions)
            AddSummaryColumn(affLevel.Abbreviation,
                w => w.AffLevels.GetValueOrDefault(affLevel.FullName), null);

        // Only the first training level is offered the group border style.
        var first = true;
        foreach (var titLevel in jumpTypesConfig.TandemInstructorTrainingDefinitions.EmptyIfNull())
        {
            AddSummaryColumn(titLevel.Abbreviation,
                w => w.TitLevels.GetValueOrDefault(titLevel.FullName), first ? groupStartStyle : null);
            first = false;
        }

        return excelGenerator.Generate();

        void AddSummaryColumn(string colName, Func<WorkSummary, int> getRelevantWork, Style? style)
        {
            // The column is added only when the level's count summed over all listed people is
            // above zero.
            if (workList.Sum(getRelevantWork) > 0) sheet.AddColumn(colName, work => getRelevantWork(work), style);
        }
    }

    private class WorkSummary(AggregateID<BC.Person.Person> personID)
    {
        public AggregateID<BC.Person.Person> PersonID { get; } = personID;
        /// <summary>
        /// The person is looked up once, at construction. When no entry is found, PInfo is null and
        /// the name columns show "[removed]".
        /// </summary>
        public PersonProjection.PersonEntry Person { get; } = Projection<PersonProjection>.Instance[personID];
        public PersonInfo? PInfo => Person?.Info;

        public decimal Total { get; private set; }
        public int PilotWorkCount { get; private set; }

        public Dictionary<string, int> AffLevels { get; } = new();
        public VideoSummary TandemInstructor { get; } = new();
        public Dictionary<string, int> TitLevels { get; } = new();
        public VideoSummary ExternalVideo { get; } = new();

        public bool Any =>
            PilotWorkCount != 0
            || AffLevels.Values.Any(c => c != 0)
            || TandemInstructor.Any
            || TitLevels.Values.Any(c => c != 0)
            || ExternalVideo.Any;

        public void Apply(DayEntry dayEntry)
        {
            // Each day's total uses the payment in effect for this person on that day's date.
            Total += dayEntry.GetTotal(Projection<WorkProjection>.Instance.GetEffectivePayment(PersonID, dayEntry.Date)
                ?.Info.Payment);
            PilotWorkCount += dayEntry.PilotWorkCount;

            foreach (var work in dayEntry.AffWork)
            {
                // Each work item adds one to the count for its level name, and the first item for
                // a level creates the entry.
                if (!AffLevels.ContainsKey(work.AffLevel))
                    AffLevels.Add(work.AffLevel, 1);
                else
                    AffLevels[work.AffLevel] += 1;
            }

            foreach (var work in dayEntry.TandemWork)
                TandemInstructor.Apply(work.CameraWork, true);

            foreach (var work in dayEntry.TandemInstructorTrainingWork)
            {
                if (!TitLevels.ContainsKey(work.Level))
                    TitLevels.Add(work.Level, 1);
                else
                    TitLevels[work.Level] += 1;
            }

            foreach (var tandemCameraWork in dayEntry.TandemVideoWork)
                ExternalVideo.Apply(tandemCameraWork.CameraWork, true);
        }
    }

    private class VideoSummary
    {
        public int None { get; private set; }
        public int Photo { get; private set; }
        public int Video { get; private set; }
        public int Both { get; private set; }

        /// <summary>
        /// With addAllJumpsToNone set, None counts every jump and the other fields count camera
        /// subsets: a photo-only jump gives None 1 and Photo 1. Otherwise None counts only jumps
        /// with neither photo nor video.
        /// </summary>
        public void Apply(PhotoVideoInfo pvi, bool addAllJumpsToNone)
        {
            if (addAllJumpsToNone) None++;

            if (pvi.WithPhoto == pvi.WithVideo)
            {
                if (pvi.WithPhoto)
                    Both++;
                else if (!addAllJumpsToNone) None++;
            }
            else
            {
                if (pvi.WithPhoto)
                    Photo++;
                else
                    Video++;
            }
        }

        /// <summary>
        /// True once any jump has been applied, with or without a camera.
        /// </summary>
        public bool Any => None + Photo + Video + Both != 0;
    }
}
