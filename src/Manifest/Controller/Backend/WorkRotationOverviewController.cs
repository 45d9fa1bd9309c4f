/*
 * Shows, for one chosen day, a staff work table: one row per person with staff work, one column
 * per load that had any, then per-type, request, overweight and total counts, plus a totals row.
 * GetData walks the day's loads in projected start order and uses TryGetJumpEntry to keep only
 * staff roles. It fills a PersonEntry per person and one SummaryRow, keyed by a dense load offset.
 * LoadCodes, the summary counts and each person's cells share that offset, so headers and cells
 * line up. Render recomputes everything on each call and schedules a refresh every ten seconds.
 */
using System.Diagnostics.CodeAnalysis;
using MainApp.Manifest.TranslationExtensions;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using MainApp.Manifest;
using BC.Manifest.Work;
using BC;
using BC.Person;
using ACL.CSS;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using CssDom = ACL.CSS.DOM;

namespace MainApp.Manifest.Controller.Backend;

class WorkRotationOverviewController
{
    /// <summary>
    /// Sets the order of the per-type count columns; RenderHeaderRow and RenderSums both follow it,
    /// and a type with no entries shows 0 via GetValueOrDefault.
    /// </summary>
    public static readonly JumperType[] StaffJumps =
    [
        JumperType.Students,
        JumperType.AFF, JumperType.Tandem, JumperType.AFFI, JumperType.STI, JumperType.Videocameraman,
        JumperType.Outplaning, JumperType.Rigger
    ];

    private const bool ShowEmptyLoads = false;

    private readonly DateEditField Date;

    public WorkRotationOverviewController()
    {
        // Starts at today; its value picks the day GetData reads.
        Date = new DateEditField(() => Time.Today, ErroneousState.DateInPast);
    }

    public VNode RenderHeader() =>
        DOM.Row(
            Date.Render(T.Day)
        );

    public VNode Render()
    {
        var (data, sums) = GetData();

        // Each render re-queries the projections, so the timed refresh keeps the table current.
        UIContext.RefreshIn(TimeSpan.FromSeconds(10));

        return DOM.Div(WrStyles.Table,
            RenderHeaderRow(sums),
            DOM.Fragment(data.Select(w => RenderWorkerRow(w, sums.LoadCodes.Count))),
            RenderSumRow(sums)
        );
    }

    private VNode RenderHeaderRow(SummaryRow sums)
    {
        return DOM.Row(
            DOM.Div(WrStyles.RowHeader, DOM.Text(T.Name)),
            DOM.Fragment(sums.LoadCodes.Select(c => DOM.Div(WrStyles.LoadRole, DOM.Text(c)))),
            DOM.Fragment(StaffJumps.Select(t => DOM.Div(WrStyles.Sum, DOM.Text(t.I())))),
            DOM.Div(WrStyles.Sum, DOM.Icon("fas fa-star")),
            DOM.Div(WrStyles.Sum, DOM.Icon("fas fa-weight-hanging")),
            DOM.Div(WrStyles.Sum, DOM.Text(@"Σ"))
        );
    }

    private VNode RenderWorkerRow(PersonEntry personEntry, int loadSheetCount)
    {
        return DOM.Row(
                DOM.Div(WrStyles.RowHeader, DOM.Text(personEntry.Person?.FirstNameLastName)),
                DOM.Fragment(Enumerable.Range(0, loadSheetCount)
                    .Select(i =>
                    {
                        // Null for loads this person has no entry on; an empty cell still holds
                        // the column.
                        var work = personEntry.LoadSheetWork.GetValueOrDefault(i);
                        if (work == null) return DOM.Div(WrStyles.LoadRole);

                        var pVInfo = work.PV;
                        // Joins the photo and video initials with "+" inside parentheses. When PV
                        // is null or HasAny is false, pVText is null and the label is just the
                        // type name.
                        string? pVText = pVInfo is { } pV && pV.HasAny()
                            ? $"({string.Join("+", new[]
                            {
                                pV.WithPhoto ? BC.Tr.PhotoInitial : null,
                                pV.WithVideo ? BC.Tr.VideoInitial : null,
                            }.WhereNotNull())})"
                            : null;

                        return DOM
                            .Row(
                                WrStyles.LoadRole & BasicStyles.AlignItemsBaseline,
                                DOM.Text(work.JumperType.I() + " " + pVText),
                                work.IsRequest ? DOM.Icon("fas fa-star") : null,
                                work.IsOverweight ? DOM.Icon("fas fa-weight-hanging") : null
                            )
                            .WithCustomStyle($"background-color: {work.JumperType.Bg()};");
                    }
                    )
                ),
                RenderSums(personEntry)
            )
            ;
    }

    /// <summary>
    /// Used for both worker rows and the totals row, as both derive from JumpSum. Order must match
    /// the header: types in StaffJumps order, then request, overweight and total.
    /// </summary>
    private VNode RenderSums(JumpSum row)
    {
        return DOM.Fragment(
            DOM.Fragment(StaffJumps.Select(t => DOM.Div(WrStyles.Sum, DOM.Text(row.JumperTypeSums.GetValueOrDefault(t).ToString())))),
            DOM.Div(WrStyles.Sum, DOM.Text(row.RequestSum.ToString())),
            DOM.Div(WrStyles.Sum, DOM.Text(row.OverweightSum.ToString())),
            DOM.Div(WrStyles.Sum, DOM.Text(row.RowSum.ToString()))
        );
    }

    private VNode RenderSumRow(SummaryRow sums)
    {
        return DOM.Row(
            DOM.Div(WrStyles.RowHeader, DOM.Text("Σ")),
            DOM.Fragment(sums.LoadSheetWork
                .OrderBy(kvp => kvp.Key)
                .Select(kvp => DOM.Div(WrStyles.LoadRole, DOM.Text(kvp.Value.ToString())))),
            RenderSums(sums)
        );
    }

    private (PersonEntry[], SummaryRow) GetData()
    {
        // Get Persons with working duties
        var sortedLoadSheetEntries = Projection<LoadSheetProjection>.Instance.GetLoadSheetsForDay(Date.Value)
            .OrderBy(l => l.ProjectedStartTime);
        // Totals for the whole day, including jumpers with no linked person.
        var loadSheetWork          = new SummaryRow();
        // Column index. It advances only for loads with at least one staff jump. Example: loads A
        // (2 staff), B (0), C (1) give A offset 0 and C offset 1, and LoadCodes holds only A's and
        // C's codes.
        var loadSheetEntryOffset   = 0;
        var personInCollection     = new Dictionary<AggregateID<Person>, PersonEntry>();
        foreach (var loadSheetEntry in sortedLoadSheetEntries)
        {
            var staffJumpCount = 0;
            foreach (var jumper in loadSheetEntry.GetSortedJumpers())
            {
                if (TryGetJumpEntry(jumper, out var jumpEntry))
                {
                    // A jumper without a person ID counts toward the totals but gets no row.
                    if ((jumper.Jumper?.Person?.PersonID ?? default(AggregateID<Person>)) is var personID && personID != default(AggregateID<Person>))
                    {
                        if (!personInCollection.TryGetValue(personID, out var pE))
                            personInCollection.Add(personID, pE = new PersonEntry(Projection<PersonProjection>.Instance[personID]));
                        // If a person appears twice on one load, the later entry replaces the
                        // cell, while the sums count both.
                        pE.LoadSheetWork[loadSheetEntryOffset] = jumpEntry;
                        pE.ApplyJumpEntryNumbers(jumpEntry);
                    }

                    ++staffJumpCount;
                    loadSheetWork.ApplyJumpEntryNumbers(jumpEntry);
                }
            }

            // Loads without staff work get no column, no count and no code.
            if (staffJumpCount > 0)
            {
                loadSheetWork.LoadSheetWork[loadSheetEntryOffset] = staffJumpCount;
                loadSheetEntryOffset++;
                loadSheetWork.LoadCodes.Add(loadSheetEntry.EffectiveCode);
            }
        }

        // SortBy receives the enabled persons' IDs and each entry's person ID as its key.
        var persons = personInCollection.Values.SortBy(
                Projection<PersonProjection>.Instance.GetEnabledPersons().Select(p => p.PersonID),
                e => e.Person.PersonID)
            .ToArray();

        return (persons, loadSheetWork);
    }

    /// <summary>
    /// Only these pairs count as staff work: Tandem or Videocameraman on tandem jumps, Rigger on
    /// team jumps, AFFI on AFF jumps, and STI on instructor-training jumps unless flagged
    /// IsNoWorkJump. Everything else returns false with jumpEntry null.
    /// </summary>
    private bool TryGetJumpEntry(JumperWrapper wrapper, [NotNullWhen(true)] out JumpEntry? jumpEntry)
    {
        jumpEntry = null;
        if (wrapper.Jumper is not { } jumper) return false;

        var showInWorkerPlaning = jumper.Jump switch
        {
            TandemJumpInfo            => jumper.JumperType switch { JumperType.Tandem or JumperType.Videocameraman => true, _ => false },
            TeamJumpInfo              => jumper.JumperType == JumperType.Rigger,
            AffJumpInfo               => jumper.JumperType == JumperType.AFFI,
            TandemInstructorTrainingJumpInfo sti => !sti.IsNoWorkJump && jumper.JumperType == JumperType.STI,
            _                                => false
        };
        if (showInWorkerPlaning) jumpEntry = new JumpEntry(jumper.JumperType, jumper.GetPhotoVideoInfo(),
            wrapper.IsRequest, HasOverweightCharge(wrapper));
        return showInWorkerPlaning;
    }

    /// <summary>
    /// Any non-null charge reported for the Tandem jumper type marks the entry overweight.
    /// </summary>
    private bool HasOverweightCharge(JumperWrapper wrapper) => LoadViewController.GetOverweightCharge(wrapper, JumperType.Tandem) != null;


    private record JumpEntry(JumperType JumperType, PhotoVideoInfo? PV, bool IsRequest, bool IsOverweight);

    /// <summary>
    /// Cells keyed by load offset plus the inherited counts for this one person.
    /// </summary>
    private class PersonEntry : JumpSum
    {
        public PersonEntry(PersonProjection.PersonEntry person)
        {
            LoadSheetWork = new Dictionary<int, JumpEntry?>();
            Person        = person;
        }

        public Dictionary<int, JumpEntry?>          LoadSheetWork { get; }
        public PersonProjection.PersonEntry Person        { get; }
    }

    /// <summary>
    /// LoadSheetWork maps each load offset to its staff jump count; LoadCodes holds the load codes
    /// in the same offset order for the header.
    /// </summary>
    private class SummaryRow : JumpSum
    {
        public Dictionary<int, int>  LoadSheetWork { get; } = new();
        public List<string> LoadCodes      = new();
    }

    private class JumpSum
    {
        public int                                                          RequestSum    { get; private set; }
        public int                                                          OverweightSum { get; private set; }
        public int                                                          RowSum        { get; private set; }
        public Dictionary<JumperType, int> JumperTypeSums { get; }  = new();

        /// <summary>
        /// Each entry adds one to the row total and to its type. Request and overweight are counted
        /// independently: a tandem request with an overweight charge raises RowSum, Tandem,
        /// RequestSum and OverweightSum by one each.
        /// </summary>
        public void ApplyJumpEntryNumbers(JumpEntry jumpEntry)
        {
            RowSum++;
            JumperTypeSums[jumpEntry.JumperType] = JumperTypeSums.GetValueOrDefault(jumpEntry.JumperType) + 1;
            if (jumpEntry.IsRequest) RequestSum++;
            if (jumpEntry.IsOverweight) OverweightSum++;
        }
    }

    public class WrStyles
    {
        public static Style Table;
        public static Style RowHeader;
        public static Style LoadRole;
        public static Style Sum;

        /// <summary>
        /// Styles are registered once in the static constructor, before any field is used.
        /// </summary>
        static WrStyles() => CssDom.RegisterStyles<WrStyles>();

        /// <summary>
        /// Table shades alternate direct child rows dark and light grey. The fixed widths keep each
        /// column the same width in every row.
        /// </summary>
        Rule[] Rules => CssDom.RuleSet(
            CssDom.Def(
                Table,
                CssDom.Width("fit-content"),
                CssDom.Def(
                    "& > div:nth-child(even)",
                    CssDom.BackgroundColor("darkgrey")
                ),
                CssDom.Def(
                    "& > div:nth-child(odd)",
                    CssDom.BackgroundColor("lightgrey")
                )
            ),
            CssDom.Def(
                RowHeader,
                CssDom.Width("15rem")
            ),
            CssDom.Def(
                LoadRole,
                CssDom.Width("5rem")
            ),
            CssDom.Def(
                Sum,
                CssDom.Width("2rem")
            )
        );
    }
}
