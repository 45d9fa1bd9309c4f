/*
 * Builds a spreadsheet of students' progress through the configured AFF levels. It walks every
 * load sheet in date order, collects one AffStudent per person found on AFF jumps, and records the
 * latest date each level was jumped. Only students with at least one level date inside the chosen
 * range are written out, one column per level plus contact details, the latest level date and a
 * separate first-jump date.
 */
using BC;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Person;
using ACL.ES;
using ACL.ExcelGenerator;
using ACL.MUI;
using NPOI.SS.UserModel;

namespace MainApp.Manifest.Export.Reports;

class AffCompletionReport(DateFilter dateRange) : ExcelReport {
    protected override string FileName => $"{Tr.PersonalizedAffEquivalent} Completion";

    protected override IWorkbook CreateWorkbook() {
        var affLevels = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions;
        // Keyed by person so a student appearing on many load sheets is merged into one row.
        var students = new Dictionary<AggregateID<Person>, AffStudent>();
        // Ascending date order makes the first sighting of a student their earliest jump, which
        // becomes FirstJump.
        foreach (var entry in Projection<LoadSheetProjection>.Instance.OrderBy(l => l.Info.Date)) {
            foreach (var jump in entry.Jumps) {
                if (jump is not AffJumpInfo affJump)
                    continue;
                foreach (var student in affJump.StudentInfo.Students) {
                    // Students without a linked person are skipped, since they cannot be keyed or
                    // looked up.
                    if (student.PersonID == default)
                        continue;
                    if (!students.TryGetValue(student.PersonID, out var affStudent)) {
                        var person = Projection<PersonProjection>.Instance[student.PersonID];
                        // Name and contact fields stay null when the person is not found.
                        // LevelsDone has one slot per AFF definition, and a default date means the
                        // level was never jumped.
                        affStudent = new AffStudent(
                            person?.Info.FirstName,
                            person?.Info.LastName,
                            person?.EmailAddresses.FirstOrDefault()?.Info.Address,
                            person?.PhoneNumbers.FirstOrDefault()?.Info.Number,
                            entry.Info.Date,
                            new DateOnly[affLevels.Length]
                        );
                        students.Add(student.PersonID, affStudent);
                    }

                    var levelIndex = GetLevelIndex(affJump.FullName);
                    // The student record is still kept when the jump matches no configured level;
                    // only the level date is skipped.
                    if (levelIndex == -1)
                        continue;
                    var levelDate = affStudent.LevelsDone[levelIndex];
                    // Keeps the latest date per level. For example, level 3 jumped on 1 May and
                    // again on 8 May ends up storing 8 May.
                    if (entry.Info.Date < levelDate)
                        continue;
                    affStudent.LevelsDone[levelIndex] = entry.Info.Date;
                }
            }
        }

        var defaultStyle = new Style(BuiltInFormat.Date_MMM_dd_yyyy);

        // Returns the position of the first definition whose FullName equals the jump's name, or
        // -1 when none matches. A missing match yields the default tuple, whose null item is the
        // signal.
        int GetLevelIndex(string level) {
            var (expectedLevel, index) = affLevels.WithIndex().FirstOrDefault(t => t.item.FullName == level);
            if (expectedLevel == null)
                return -1;
            return index;
        }

        var workbook = new ExcelGenerator();
        // A student is listed if any level date passes the range filter, not only the first-jump
        // date.
        var sheet = workbook.AddSheet("Students", students.Values.Where(s => s.LevelsDone.Any(d => dateRange.IsInRange(d))));
        sheet.AddColumn(T.FirstName, s => s.FirstName);
        sheet.AddColumn(T.LastName, s => s.LastName);
        sheet.AddColumn(T.EmailAddress, s => s.Email);
        sheet.AddColumn(T.PhoneNumber, s => s.Phone);
        // The latest date across all levels, i.e. the most recent level jumped.
        sheet.AddColumn("Last Jump", s => ToCellValue(s.LevelsDone.Max()), defaultStyle);
        sheet.AddColumn(affLevels.FirstOrDefault()?.Abbreviation + " initial",
            s => s.FirstJump == s.LevelsDone.FirstOrDefault() ? (string?)null : ToCellValue(s.FirstJump), defaultStyle);
        foreach (var level in affLevels)
            sheet.AddColumn(level.Abbreviation, s => ToCellValue(s.LevelsDone[GetLevelIndex(level.FullName)]), defaultStyle);
        return workbook.Generate();
    }

    /// <summary>
    /// A default date means no jump and becomes an empty cell. Any other date becomes a midnight
    /// DateTime so the date style applies.
    /// </summary>
    internal static CellValue ToCellValue(DateOnly date) {
        if (date == default)
            return new CellValue((string?)null);
        return date.ToDateTime(default(TimeOnly));
    }

    record struct AffStudent(string FirstName, string LastName, string Email, string Phone, DateOnly FirstJump,
        DateOnly[] LevelsDone);
}
