/*
 * Exports a single person's jumps within a date range. It finds that person's entry on each day's
 * load sheets and lists date, load, time, jump type, jumper type and altitude.
 */
using ACL.ES;
using ACL.ExcelGenerator;
using ACL.MUI;
using ACL.UI.React;
using BC;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using MainApp.Manifest.Export.Reports;
using NPOI.SS.UserModel;
using MainApp.Manifest.TranslationExtensions;

namespace MainApp.Manifest.Export.Reports;

class JumpHistoryReport : ExcelReport {
    private readonly DateFilter _dateRange;
    private readonly PersonFilter PersonFilter;

    public JumpHistoryReport(DateFilter dateRange) {
        _dateRange = dateRange;
        // Holds the person picked through the filter UI; the report is only valid once a person is
        // set.
        PersonFilter = new PersonFilter();
    }

    /// <summary>
    /// With no person selected the name ends in a space, which becomes "jump_history_.xlsx".
    /// </summary>
    protected override string FileName => "jump history " + PersonFilter.Person?.FirstNameLastName;
    public override bool HasValidParameters => PersonFilter.Person != null;

    protected override IWorkbook? CreateWorkbook() {
        // Per load sheet, takes the first jumper in sorted order whose person matches. Sheets
        // where the person is absent give null and are dropped by WhereNotNull.
        var jumps = _dateRange.GetDatesInRange()
            .SelectMany(d => Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(d))
            .Select(l => l.GetSortedJumpers().FirstOrDefault(w =>
                w.Jumper?.Person?.PersonID == PersonFilter.Person?.PersonID))
            .WhereNotNull();

        // Read once so every altitude row uses the same configured unit.
        var altitudeUnit = Projection<ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit;

        var workbook = new ExcelGenerator();
        var sheet = workbook.AddSheet("jumps", jumps);
        sheet.AddColumn(Tr.Date, w => w.LoadSheet.Info.Date.ToShortDateString());
        sheet.AddColumn(Tr.LoadSheet, w => w.LoadSheet.EffectiveCode);
        sheet.AddColumn(Tr.Time, w => w.LoadSheet.ProjectedStartTime.ToShortTimeString());
        sheet.AddColumn(Tr.JumpType, w => w.Jumper?.Jump.GetJumpType().T().ToString());
        sheet.AddColumn(Tr.JumperType, w => w.Jumper?.JumperType.T().ToString());
        sheet.AddColumn(Tr.Altitude,
            w => $"{w.Jumper?.Jump.JumpAltitude.ToString(altitudeUnit)} {altitudeUnit.I()}");
        return workbook.Generate();
    }

    /// <summary>
    /// Supplies the person picker that the report's parameters depend on.
    /// </summary>
    public VNode RenderFilter() {
        return DOM.Fragment(
            PersonFilter.Render()
        );
    }
}
