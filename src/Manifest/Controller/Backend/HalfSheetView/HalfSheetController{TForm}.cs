/*
 * Renders the back-office half-sheet screen, which has a button row, the unmanifested half-sheet
 * groups with selectable entries, and a waiver picker or order panel next to the open form.
 * SelectedHalfSheets is toggled by each entry's checkbox. The new-group and confirm-class buttons
 * read it, send batch commands and hand over its Clear method to empty it. CurrentEdit holds the
 * open form, which the subclass creates through its NewForm overloads; the form's close callback
 * sets it back to null. A separate modal creates manual waivers through ManualWaiverForm.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using BC;
using BC.Manifest.Config;
using BC.Manifest.HalfSheet;
using BC.Manifest.HalfSheet.Command;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.Person;
using GarreMex.Waiver.Api;
using MainApp.Manifest.TranslationExtensions;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using static ACL.NUI.Styles;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

abstract partial class HalfSheetController<TForm> : HalfSheetController where TForm : HalfSheetForm
{
    /// <summary>
    /// Null means no form is open, and the middle column then lists existing half-sheets.
    /// </summary>
    protected TForm? CurrentEdit;
    /// <summary>
    /// A non-null value opens the manual-waiver modal. Cancel or the create action's callback
    /// resets it to null.
    /// </summary>
    private ManualWaiverForm? ManualWaiver;

    protected abstract TForm NewForm();
    protected abstract TForm NewForm(AggregateID<HalfSheet> halfSheetID, HalfsheetInfo halfSheetInfo);
    protected abstract VNode? RenderGoToCheckoutIfUnpaidButton(HalfSheetEntry halfSheetEntry);
    protected abstract VNode RenderOrders();

    public VNode RenderButtons()
    {
        // Check In is enabled only while no form is open, so it cannot replace a form in progress.
        return Row(BgWhite & PY2 & MB2 & WFull,
            Button(Tr.CheckIn, ButtonType.Secondary, () => CurrentEdit = NewForm(), CurrentEdit == null, Size.Small),
            RenderNewGroupButton(),
            RenderClassButton(),
            Button(InternationalString.T("Manual waiver", "Manueller Waiver"), ButtonType.Secondary, () => ManualWaiver = new ManualWaiverForm(null),true, Size.Small),
            Div(W10),
            CurrentEdit?.RenderExtraButtons() );
    }

    private VNode? RenderNewGroupButton()
    {
        if (Projection<ConfigProjection>.Instance.ProgramConfig.Halfsheet.HideCreateNewGroupButton)
            return null;

        if (SelectedHalfSheets.Count == 0)
            return null;

        // A fresh ID is created on every render and captured by the click handler, so all selected
        // half-sheets move into the same new group.
        var newGroupID = AggregateID<HalfsheetInfo>.Create();
        return Button(Tr.NewGroup, ButtonType.Warning, () =>
            {
                ICommand[] commands = SelectedHalfSheets.Select(h => new ChangeHalfSheetGroup(h.HalfSheetID, newGroupID, false)).ToArray();
                // The selection's Clear is passed in the same slot that Render uses to close the
                // manual-waiver modal.
                return new CommandAction(new BatchCommand(true, commands), null, SelectedHalfSheets.Clear);
            },
            true,
            Size.Small);
    }

    private VNode? RenderClassButton()
    {
        if (!Projection<ConfigProjection>.Instance.ProgramConfig.Halfsheet.EnableClass)
            return null;

        if (SelectedHalfSheets.Count == 0)
            return null;

        // The class controls disappear if any selected entry has already gone to class, so a mixed
        // selection cannot be confirmed.
        if (SelectedHalfSheets.Any(h => h.WentToClass))
            return null;

        return Fragment(
            GroundSchoolController.RenderInstructorSelection(Tr.Instructor, Instructor, BC.Permit.PermitType.Professional)
                .WithStyle(BackendStyles.InstructorSelectionLabelAlignRight),
            Button(Tr.ConfirmClass, ButtonType.Primary, ConfirmClass, true, Size.Small) );
    }

    protected readonly HashSet<HalfSheetEntry> SelectedHalfSheets = [];
    /// <summary>
    /// Starts at the default ID. The instructor selection writes it, and ConfirmClass reads
    /// whatever is set when clicked.
    /// </summary>
    private ACL.MUI.Form.EditField<AggregateID<BC.Person.Person>> Instructor = new(() => default);

    public VNode Render()
    {
        // The middle column depends on the form. With no form, existing groups are shown. With a
        // form but no booking assignee, the waiver list is shown, or nothing in edit mode. With an
        // assignee, RenderOrders is shown.
        return Row(Styles.H100,
            Modal(ManualWaiver != null, T.Create2(Tr.Waiver), () => ManualWaiver?.Render(),
            [
                Button(T.Cancel, ButtonType.Cancel, () => ManualWaiver = null, true),
                Button(T.Create, ButtonType.Primary, () => new CommandAction(ManualWaiver?.GetCommand(), null, () => ManualWaiver = null), true)
            ]),
            CurrentEdit == null ? RenderExistingHalfSheets() :
                CurrentEdit.CurrentBookingAssignee == null ? CurrentEdit.IsEditMode ? null : RenderWaivers()
                                                           : RenderOrders(),
            Col(HFull, CurrentEdit?.Render(() => CurrentEdit = null))
        );
    }

    private VNode RenderExistingHalfSheets()
    {
        return Col(ML2,
            Projection<HalfSheetProjection>.Instance.UnmanifestedGroups.Select(RenderHalfSheetGroup));
    }

    private VNode RenderHalfSheet(HalfSheetEntry halfSheetEntry)
    {
        // The checkbox toggles membership: Remove returns false when the entry is absent, and then
        // it is added. Companion entries show only a nickname on the companion background, and
        // unknown info types throw.
        return Row(Styles.AlignItemsBaseline,
            CheckBox(null, () => SelectedHalfSheets.Contains(halfSheetEntry), a =>
            {
                // ReSharper disable once InvertIf
                if (!SelectedHalfSheets.Remove(halfSheetEntry))
                    SelectedHalfSheets.Add(halfSheetEntry);
            }),
            halfSheetEntry.HalfSheet switch
            {
                HalfsheetInfo halfSheet => RenderHalfSheetName(halfSheet),
                SportJumpingCompanionHalfsheetInfo halfSheet => Text(Projection<PersonProjection>.Instance[halfSheet.PersonID]?.NickLastName).WithCustomStyle($"background-color: {JumperType.Companion.Bg()}"),
                var other => throw ThrowHelper.UnknownHalfSheetInfoType(other)
            },
            RenderGoToCheckoutIfUnpaidButton(halfSheetEntry)
        );

        VNode RenderHalfSheetName(HalfsheetInfo halfSheet)
        {
            // If the linked waiver is missing, both name parts are null and the text is a single
            // space. NeedsClass highlights entries not yet at class when classes are enabled.
            var waiverEntry = Projection<SchoolTandemProjection>.Instance[halfSheet.WaiverID]?.WaiverEntry;
            return Text(waiverEntry?.FirstName + " " + waiverEntry?.LastName,
                Styles.Clickable & (Projection<ConfigProjection>.Instance.ProgramConfig.Halfsheet.EnableClass && !halfSheetEntry.WentToClass ? HalfSheetStyles.NeedsClass : null),
                () => CurrentEdit = NewForm(halfSheetEntry.HalfSheetID, halfSheet));
        }
    }

    /// <summary>
    /// An empty query shows today's list, and any text switches to the search over all waivers.
    /// </summary>
    protected SearchQuery WaiverSearch = SearchQuery.Empty;

    private VNode RenderWaivers()
    {
        var today = ACL.Sys.Time.Today;

        // With no search, only today's unmanifested first-jump waivers are listed. A search covers
        // first-jump waivers regardless of date or manifest state and caps the list at the 50
        // newest. Both lists are sorted by signature time, newest first.
        return Col(HalfSheetStyles.ScrollableColContainer,
            H2(Tr.Waivers), SearchInput(T.Search, WaiverSearch.Query, s => WaiverSearch = s, BasicStyles.W15C),
            Col(HalfSheetStyles.ScrollableCol & ML2, WaiverSearch.IsEmpty
                ? Fragment(Projection<SchoolTandemProjection>.Instance[today]
                    .Where(w => w.WaiverEntry.WaiverType == WaiverType.FirstJump && !w.IsManifested)
                    .OrderByDescending(w => GetRelevantWaiverDate(w, false))
                    .Select(w => RenderWaiver(w, today.Year, false)))
                : Fragment(Projection<SchoolTandemProjection>.Instance.Where(w =>
                           {
                               // ReSharper disable once ConvertClosureToMethodGroup
                               return w.WaiverEntry.WaiverType == WaiverType.FirstJump && WaiverSearch.Matches(w.WaiverEntry, s => GetWaiverStrings(s));
                           })
                           .OrderByDescending(w => GetRelevantWaiverDate(w, false))
                           .Take(50)
                           .Select(w => RenderWaiver(w, today.Year, true)))
            ));
    }

    private VNode RenderWaiver(SchoolTandemEntry waiver, int currentYear, bool isFromSearch)
    {
        var waiverDate = GetRelevantWaiverDate(waiver, true);

        // CurrentEdit is non-null here because Render calls RenderWaivers only while a form is
        // open.
        bool IsSelected() => CurrentEdit!.SelectedWaiverIDs.Contains(waiver.SchoolTandemID);
        bool IsFromOtherYear() => waiverDate.Year != currentYear;
        // For example, a waiver signed last year is greyed out and never selectable, even when
        // found by search.
        bool IsSelectable() => !IsSelected() && !IsFromOtherYear() && (isFromSearch || !waiver.IsManifested);

        return Col((IsSelectable() ? BasicStyles.SelectableCardChild : BasicStyles.CardChild)
                   & (IsSelected() ? BorderGreen800 : null) & (IsFromOtherYear() ? BgGray300 : null) & P2 & WFull,
            () =>
            {
                // Selectability is checked again at click time, so a second click on an added
                // waiver does nothing.
                if (IsSelectable())
                    CurrentEdit!.Add(waiver);
            },
            Row(Styles.MultiTextRow, Text(waiver.WaiverEntry.FirstName), Text(waiver.WaiverEntry.LastName)),
            isFromSearch ? Row(Text(waiver.WaiverEntry.DateOfBirth.NUllIfDefault()?.ToShortDateString(), BasicStyles.W6C),
                Text(waiver.WaiverEntry.EMail)) : null,
            Row(Styles.MultiTextRow, Text(waiverDate.ToString("g")))
        );
    }

    private DateTimeOffset GetRelevantWaiverDate(SchoolTandemEntry waiver, bool returnLocalTime)
    {
        var waiverDate = waiver.WaiverEntry.Signed;
        // Sorting uses the raw offset value and display uses local time. The local year feeds
        // IsFromOtherYear.
        return returnLocalTime ? Time.ToTimeZone(waiverDate) : waiverDate;
    }

    protected static readonly Random Random = new();

    private CommandAction ConfirmClass()
    {
        // Commands are ordered by SortTimestamp, and each carries the instructor selected at click
        // time.
        ICommand[] commands = SelectedHalfSheets.OrderBy(e => e.SortTimestamp).Select(e => new MarkHalfSheetAsGoneToClass(e.HalfSheetID, Instructor.Value)).ToArray();
        return new CommandAction(new BatchCommand(true, commands), null, SelectedHalfSheets.Clear);
    }
}
