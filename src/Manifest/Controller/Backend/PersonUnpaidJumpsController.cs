/*
 * Lists every person and team that has unpaid service usages from the ticket projection. Persons
 * are matched against the name search and sorted by last name; teams come after all persons and
 * are not name-filtered. For each entity, usages in the date filter's range are grouped by day,
 * then by ticket and repeat flag. The combined list is paged in steps of 20. Persons also get a
 * button that opens checkout for them.
 */
using ACL.MUI;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Manifest.Ticket;
using BC.OrderItems;
using BC.Person;
using MainApp.Manifest.Controller.SharedViews.Ticket;
using ACL.ES;
using BC;
using static ACL.MUI.DOM;

namespace MainApp.Manifest.Controller.Backend;

class PersonUnpaidJumpsController
{
    const int DisplayCountInterval = 20;
    /// <summary>
    /// All-time range, so no unpaid usage is hidden until the user narrows the dates.
    /// </summary>
    readonly Export.DateFilter DateFilter = new(Export.DateFilter.RangeMode.AllTime);

    SearchQuery FilterName = SearchQuery.Empty;
    int DisplayCount = DisplayCountInterval;

    public VNode RenderHeader()
    {
        return Fragment(
            DateFilter.Render(),
            DOM.SearchInput(Tr.Search!, FilterName.Query, s => FilterName = s),
            DOM.H1(Tr.UnpaidJumps!)
        );
    }

    public VNode Render()
    {
        var personEntries = Projection<TicketProjection>.Instance.GetPersonEntries()
            .Select(g => (PersonEntry: Projection<BC.Manifest.Person.PersonProjection>.Instance[g.Key]!, Usages: g))
            .Where(t => t.PersonEntry?.Matches(FilterName) ?? true)
            .OrderBy(t => t.PersonEntry?.Info.LastName)
            .Select(t =>
            {
                return RenderEntity(t.Usages.ToArray<TicketProjection.IServiceUserEntry>());
            });
        var teamEntries = Projection<TicketProjection>.Instance.GetTeamEntries()
            .Select(te => RenderEntity(te));

        // WhereNotNull drops entities that render nothing because no unpaid usage falls in the
        // date range.
        var result = personEntries.Concat(teamEntries).WhereNotNull().ToArray(DisplayCount, out var hasNext);

        return DOM.Div(
            DOM.Fragment(result),
            !hasNext ? null : DOM.Button(Tr.ShowMore!, ButtonType.Outlined, () => DisplayCount += DisplayCountInterval, true),
            DisplayCount <= DisplayCountInterval ? null : DOM.Button(Tr.ShowLess!, ButtonType.Outlined, () => DisplayCount -= DisplayCountInterval, true)
        );
    }

    VNode? RenderEntity(params TicketProjection.IServiceUserEntry[] entries)
    {
        if (entries.Length is 0)
            return null;

        // The first entry decides the header, since all entries passed in belong to one person or
        // one team.
        var header = entries[0] switch
        {
            TicketProjection.IPersonServiceUserEntry pse => Projection<BC.Manifest.Person.PersonProjection>.Instance[pse.PersonID] is { } p ? p.NickLastName : $"[{Tr.Deleted}]",
            TicketProjection.ITeamServiceUserEntry tse => Projection<BC.Team.TeamProjection>.Instance[tse.TeamID] is { } t ? t.Info.Name : $"[{Tr.Deleted}]",
            _ => Log.Error<string>(entries[0].GetType().FullName + " not implemented")
        };

        // Usages are grouped by date, and dates outside the filter are dropped. Each day is then
        // split by (ticket, repeat flag). For example, three usages of one ticket on one day
        // become a single "3x" row.
        var jumpEntries = entries
            .SelectMany(e => e.UnpaidServiceUsages)
            .GroupBy(BaseTicketView.GetUsageDate)
            .Where(g => DateFilter.IsInRange(g.Key))
            .Select(g => DOM.Div(BasicStyles.Section,
                DOM.H4(g.Key.ToString("d")),
                DOM.Div(
                    BasicStyles.Section,
                    g.GroupBy(j => (j.NeededTicket, j.IsRepeatService))
                        .Select(RenderJumpEntry)
                )
            ))
            .ToArray();

        // Returning null here lets the caller's WhereNotNull skip an entity with nothing left to
        // show.
        if (jumpEntries.Length is 0)
            return null;

        VNode? PayButton = null;
        // Only person entries get the pay button; team headers are rendered without one.
        if (entries[0] is TicketProjection.IPersonServiceUserEntry psue)
            PayButton = DOM.IconButton("fas fa-dollar-sign", () => Session.Instance.BackendController.GoToCheckout(psue.PersonID), BasicStyles.DangerText);

        return DOM.Div(
            BasicStyles.Section,
            DOM.Row(
                DOM.H2(header),
                PayButton!
            ),
            DOM.Fragment(jumpEntries)
        );
    }

    /// <summary>
    /// The group key holds the ticket and the repeat flag. Groups marked as repeats get an extra
    /// "RJ" label after the ticket.
    /// </summary>
    public static VNode RenderJumpEntry(IGrouping<(TicketInfo, bool), TicketProjection.ServiceUsageEntry> group)
    {
        var (ticketName, ticketNode) = BaseTicketView.GetTicketRenderParts(group.Key.Item1);

        return DOM.WrappingRow(
            Styles.MultiTextRow,
            DOM.Text($"{group.Count()}x"),
            DOM.Text(ticketName),
            ticketNode!,
            group.Key.Item2 ? DOM.Text("RJ") : null!
        );
    }
}
