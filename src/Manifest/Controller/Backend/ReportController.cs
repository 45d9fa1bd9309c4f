/*
 * Shows a list of downloadable reports, one row each with a title, optional settings and a
 * download button. A single yearly date filter is shown in the header and is shared by every
 * report except the weekly one, so changing it changes what those reports cover. The download
 * button is enabled and given content only when a report says its parameters are valid.
 */
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;
using BC;
using MainApp.Manifest.Export;
using MainApp.Manifest.Export.Reports;
using MainApp.Manifest.Export.Reports.Sysavia;
using MainApp.Manifest.Export.Reports.TakeOff;
using static ACL.NUI.Styles;
using static ACL.Sys.InternationalString;

namespace MainApp.Manifest.Controller.Backend;

class ReportController
{
    readonly DateFilter DateFilter;
    readonly JumpHistoryReport JumpHistoryReport;
    readonly WaiverMailsReport WaiverMailsReport;
    readonly WeeklyJumpsReport WeeklyJumpsReport;
    readonly InvoiceSummaryReport InvoiceSummaryReport;
    readonly WorkReport WorkReport;
    private readonly AffCompletionReport AffCompletionReport;

    public ReportController()
    {
        // The filter has to exist before the reports, because they receive it in their
        // constructors.
        DateFilter = new(DateFilter.RangeMode.Year);
        JumpHistoryReport = new(DateFilter);
        WaiverMailsReport = new(DateFilter);
        // The weekly report takes no shared filter; its row shows its own filter controls instead.
        WeeklyJumpsReport = new();
        InvoiceSummaryReport = new(DateFilter);
        WorkReport = new(DateFilter);
        AffCompletionReport = new(DateFilter);
    }

    public VNode RenderHeader()
    {
        return DateFilter.Render();
    }

    public VNode Render()
    {
        var rowStyle = BasicStyles.CardChild & ItemsBaseline & PX4 & PY2 & GapX2 & WFull;
        return DOM.Div(WFit,
            DOM.Row(rowStyle,
                DOM.H4(T("Jump history report", "Sprunghistorienbericht")!),
                JumpHistoryReport.RenderFilter(),
                RenderButton(JumpHistoryReport)
            ),
            DOM.Row(rowStyle,
                DOM.H4(T("Waiver mails report", "Waiveremailbericht")!),
                RenderButton(WaiverMailsReport)
            ),
            DOM.Row(rowStyle,
                DOM.H4("Takeoff weekly"),
                WeeklyJumpsReport.RenderFilter(),
                RenderButton(WeeklyJumpsReport)
            ),
            DOM.Row(rowStyle,
                DOM.H4(T("Invoice summary", "Rechnungszusammenfassung")!),
                RenderButton(InvoiceSummaryReport)
            ),
            DOM.Row(rowStyle,
                DOM.H4(T("Work summary", "Arbeitszusammenfassung")!),
                DOM.CheckBox(Tr.NickName!, () => WorkReport.ShowNickname, b => WorkReport.ShowNickname = b),
                DOM.CheckBox(Tr.Pilot!, () => WorkReport.ShowPilot, b => WorkReport.ShowPilot = b),
                RenderButton(WorkReport)
            ),
            DOM.Row(rowStyle,
                DOM.H4(T($"{Tr.PersonalizedAffEquivalent} completion", $"{Tr.PersonalizedAffEquivalent} Abschluss")!),
                RenderButton(AffCompletionReport)
            )
        );
    }

    /// <summary>
    /// Builds the button with no click action, disabled when the parameters are invalid.
    /// </summary>
    VNode RenderButton(IExport report)
    {
        var button = DOM.Button(Web.Download!, default, (Action?)null, report.HasValidParameters, default, MLAuto);
        if (report.HasValidParameters)
            button = button.WithContent(report.GetMimeContent);
        return button;
    }
}
