/*
 * Renders a ticket overview panel from the service-user entries a subclass supplies: filter
 * buttons on top, then sections for available, transferred, used and voided tickets. The four
 * private filter fields are shared state: click handlers change them, and the section methods read
 * them on the next Render to decide what to show. Tickets with equal subclass-defined grouping
 * keys collapse into one card with a count badge. Used tickets are grouped by usage date and year.
 * Nested bulk-action classes build modal dialogs that send one batch of void, transfer or
 * price-change commands for the first N tickets of a group.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Components.Search;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.Invoice;
using BC.Manifest.Config;
using BC.Manifest.Ticket;
using BC.Manifest.Ticket.Command;
using static BC.Manifest.Ticket.TicketProjection;
using BC.TransferSystem;
using BC.Webshop;
using MainApp.Manifest.Controller.Backend.PersonView;
using System;
using System.Collections.Generic;
using System.Linq;
using static ACL.MUI.DOM;
using ACL.Units;

namespace MainApp.Manifest.Controller.SharedViews.Ticket;

abstract class BaseTicketView
{

	/// <summary>
	/// Flags value; None means no type restriction, and any other combination keeps only entries
	/// whose mapped type flag is set.
	/// </summary>
	private TicketTypeFilter TicketTypeFilter;
	private PaidFilter PaidFilter;
	private UsedFilter UsedFilter;
	/// <summary>
	/// Starts at Valid rather than the enum default, so the voided section stays hidden and the
	/// voided filter shows as an active, clearable button until the user resets it.
	/// </summary>
	private VoidedFilter VoidedFilter = VoidedFilter.Valid;

	/// <summary>
	/// Read again on every Render, by the type filter and by AvailableTicketCount; null items are
	/// skipped when rendering.
	/// </summary>
	public abstract IEnumerable<IServiceUserEntry> ServiceUserEntries
	{ get; }
	/// <summary>
	/// If you do overload <see cref="DeleteSingleTicket"/>, insert <see cref="BulkDelete"/> there.
	/// </summary>
	protected BulkTicketAction BulkAction { get; set; }

	/// <summary>
	/// Passed as the action for each used-ticket card; the default null result leaves the card's
	/// button column empty.
	/// </summary>
	protected virtual VNode DeleteSingleTicket(AggregateID<BC.Manifest.Ticket.Ticket> id)
		=> null;

	/// <summary>
	/// You can use <see cref="BulkDelete"/> here
	/// </summary>
	protected virtual VNode AvailableTicketsGroupActions(TicketEntry[] tickets)
		=> null;


	/// <summary>
	/// Used as the GroupBy key with default equality, so equal keys (for example value tuples with
	/// equal members) merge tickets into one card, while reference-type keys without value equality
	/// leave each ticket alone.
	/// </summary>
	protected abstract object GetTicketGroupCharacteristics(TicketEntry ticket, TicketTransferRenderMode mode);

	#region filters

	/// <summary>
	/// Example: filter JumpTicket|GearTicket keeps a PersonGearEntry (GearTicket set) but drops a
	/// PersonCourseEntry.
	/// </summary>
	private bool MatchesFilter(IServiceUserEntry sue)
		=> TicketTypeFilter == TicketTypeFilter.None
			|| TicketTypeFilter.HasFlag(Map(sue));

	#endregion

	/// <summary>
	/// Sums over all supplied entries, ignoring every filter.
	/// </summary>
	public int AvailableTicketCount
		=> ServiceUserEntries.Sum(e => e.AvailableTicketCount);

	public VNode Render()
	{
		// Type filtering happens here once; the used, paid and voided filters are applied inside
		// each section method.
		var allServiceUserEntries = ServiceUserEntries
			.WhereNotNull()
			.ConditionalWhere(TicketTypeFilter != TicketTypeFilter.None, MatchesFilter)
			.ToArray();
		// When no entry survives, the whole view, including the filter header and bulk action,
		// renders as null.
		if (allServiceUserEntries.Length == 0)
			return null;
		else
			return ScrollContainer(
				body: Fragment(
					Div(BulkAction?.Render()),
					RenderHeader()
				),
				children: Fragment(
					RenderUnusedTickets(allServiceUserEntries),
					RenderTransferredTickets(allServiceUserEntries),
					RenderUsedTickets(allServiceUserEntries),
					RenderVoidedTickets(allServiceUserEntries)
			));
	}

	/// <summary>
	/// Each RenderFilter call gets a setter lambda that writes back to its field, so a click
	/// changes what the next Render shows.
	/// </summary>
	private VNode RenderHeader()
		=> Row(PvStyles.FilterRow,
			H4($"{T.Filter}:", Styles.HeaderStyle),
			RenderFilter(UsedFilter, t => UsedFilter = t, UsedFilterT),
			Div().WithCustomStyle("width: 20px;"),
			RenderFilter(PaidFilter, t => PaidFilter = t, PaidFilterT),
			Div().WithCustomStyle("width: 20px;"),
			RenderFilter(VoidedFilter, t => VoidedFilter = t, VoidedFilterT),
			Div().WithCustomStyle("width: 20px;"),
			RenderTypeFilter()
		);

	/// <summary>
	/// Available tickets are unused, valid and not in the unpaid set here, so the Used, Unpaid or
	/// Voided filter hides this section; it is also hidden when no entry has available tickets.
	/// </summary>
	private VNode RenderUnusedTickets(IServiceUserEntry[] entries)
	{
		if (UsedFilter == UsedFilter.Used
			|| PaidFilter == PaidFilter.Unpaid
			|| VoidedFilter == VoidedFilter.Voided
			|| entries.All(e => e.AvailableTicketCount == 0))
			return null;
		return Div(
			H4(BC.Tr.AvailableTickets, Styles.HeaderStyle),
			RenderAvailableTicketList(entries.SelectMany(e => e.AvailableTickets), AvailableTicketsGroupActions)
		);
	}

	/// <summary>
	/// Shown only when neither the used nor the paid filter is set and the voided filter is not
	/// Valid; the void comment takes the transfer-line slot of each card.
	/// </summary>
	private VNode RenderVoidedTickets(IServiceUserEntry[] entries)
	{
		if (!(UsedFilter == UsedFilter.None
			&& PaidFilter == PaidFilter.None
			&& VoidedFilter != VoidedFilter.Valid)
			|| entries.All(e => e.VoidedTicketCount == 0))
			return null;
		return Div(
			H4(BC.Tr.Voided, Styles.HeaderStyle),
			WrappingRow(
				from t in GroupSimilarTickets(entries.SelectMany(e => e.VoidedTickets), TicketTransferRenderMode.NewOwner)
				select RenderGroupedTicket(t.First, t.All, null, Text(t.First.VoidComment))
			)
		);
	}

	/// <summary>
	/// Hidden under the Unused, Unpaid or Voided filter. The transfer line uses the first entry's
	/// person ID when it is a person entry; with a default ID, RenderTransferLine returns its
	/// danger text for person tickets.
	/// </summary>
	private VNode RenderTransferredTickets(IServiceUserEntry[] entries)
	{
		if (!(UsedFilter != UsedFilter.Unused
		    && PaidFilter != PaidFilter.Unpaid
		    && VoidedFilter != VoidedFilter.Voided)
			|| entries.All(e => e.TransferredTicketCount == 0))
			return null;

		return Div(
			H4(BC.Tr.Transferred, Styles.HeaderStyle),
			WrappingRow(
				from t in GroupSimilarTickets(entries.SelectMany(e => e.TransferredTickets), TicketTransferRenderMode.PreviousOwner)
				select RenderGroupedTicket(t.First, t.All, null, RenderTransferLine(t.First, (entries.FirstOrDefault() as IPersonServiceUserEntry)?.PersonID ?? default, BaseTicketView.TicketTransferRenderMode.PreviousOwner)
				)
			)
		);
	}

	/// <summary>
	/// Merges the entries' own usages (flagged IsPayer true) with usages they pay for others
	/// (flagged false), groups them by usage date and then year, newest first; the current year is
	/// rendered inline and older years as collapsible sections. Imported used tickets follow as
	/// always-collapsible year sections, hidden under the Unpaid or Voided filter.
	/// </summary>
	private VNode RenderUsedTickets(IServiceUserEntry[] entries)
	{
		if (UsedFilter == UsedFilter.Unused)
			return null;
		return Div(
			H4(BC.Tr.Used, Styles.HeaderStyle),
			Fragment(
				from j in entries
					.SelectMany(e => e.ServiceUsages)
					.Where(j =>
					{
						// Usages that can be paid by someone else report payment through
						// IsPaidForServiceUser instead of IsPaid.
						if (j is IExtendedPersonPayer epp)
							return MatchesPaidFilter(epp.IsPaidForServiceUser);
						else
							return MatchesPaidFilter(j.IsPaid);
					})
					.Select(j => (IsPayer: true, j))
					.Concat(entries
						.SelectMany(e => e.PayingForOthers)
						.Where(j => MatchesPaidFilter(j.IsPaid))
						.Select(j => (IsPayer: false, j)))
				group j by GetUsageDate(j.j) into g
				group g by g.Key.Year into yearGroup
				orderby yearGroup.Key descending
				select yearGroup.Key == Time.Today.Year
					? RenderYear(yearGroup)
					: ExpandableComponent.Use(
						title: H4(yearGroup.Key + ""),
						GetChildren: () => RenderYear(yearGroup)
					)
				),
			entries.All(e => e.ImportedUsedTicketCount == 0)
			|| PaidFilter == PaidFilter.Unpaid
			|| VoidedFilter == VoidedFilter.Voided
				? null
				: Fragment(
					from yearGroup in entries
						.SelectMany(e => e.ImportedUsedTickets)
						.GroupBy(t => t.ImportedUsedInfo.DateUsed)
						.GroupBy(g => g.Key.Year)
						.OrderByDescending(g => g.Key)
					select ExpandableComponent.Use(
						title: H4(yearGroup.Key + ""),
						GetChildren: () => Fragment(
							from g in yearGroup.OrderByDescending(g => g.Key)
							select Div(
								H4(g.Key + "", Styles.HeaderStyle),
								WrappingRow(
									from t in g
									select RenderTicketInfo(t, null, 1, t.ImportedUsedInfo.Reason)
								)
							)
						)
					)
				)
		);

		// The Voided filter excludes every usage. Otherwise None keeps all, Paid keeps paid and
		// Unpaid keeps unpaid; any other value goes to Log.Error with false as its fallback.
		bool MatchesPaidFilter(bool isPaid)
			=> VoidedFilter != VoidedFilter.Voided
			   && PaidFilter switch
			   {
				   PaidFilter.None => true,
				   PaidFilter.Paid => isPaid,
				   PaidFilter.Unpaid => !isPaid,
				   _ => Log.Error($"case {PaidFilter} not implemented", false)
			   };

		// Renders one heading and card row per day within a year, most recent day first.
		VNode RenderYear(IGrouping<int, IGrouping<DateOnly, (bool IsPayer, ServiceUsageEntry j)>> yearGroup)
		{
			return Fragment(
				from g in yearGroup
				orderby g.Key descending
				select Div(
					H4(g.Key + "", Styles.HeaderStyle),
					WrappingRow(g.Select(t => RenderServiceUsageEntry(t)))
				)
			);
		}
	}

	/// <summary>
	/// Builds one used-ticket card; for a usage payable by another person, the IsPayer flag decides
	/// which side of the payment is shown.
	/// </summary>
	private VNode RenderServiceUsageEntry((bool IsPayer, ServiceUsageEntry UsageEntry) t)
	{
		var (isPayer, j) = t;
		// NewOwner mode with a default person falls back to the used ticket's own owner; a null or
		// non-person ticket yields no line.
		var transferRow = RenderTransferLine(j.UsedTicket, default, TicketTransferRenderMode.NewOwner);
		VNode paymentRow = null;
		var otherPersonPaying = false;
		// For own usages paid by someone else, the transfer line gives way to a "paid by" line,
		// and otherPersonPaying hides the price, error marker and action button. For usages paid
		// for others, a "paid for" line names the jump entry's person.
		if (j is IExtendedPersonPayer { PayableByOtherPerson: true } payer)
		{
			if (isPayer)
			{
				transferRow = null;
				paymentRow = $"{BC.Tr.PaidBy}: {Projection<BC.Manifest.Person.PersonProjection>.Instance[payer.PayableBy]?.NickLastName}";
				otherPersonPaying = true;
			}
			else
				paymentRow = $"{BC.Tr.PaidFor}: {Projection<BC.Manifest.Person.PersonProjection>.Instance[(j as PersonJumpEntry)?.PersonID ?? default]?.NickLastName}";
		}

		// Only jump entries have a load sheet; other usages show no code.
		var loadSheetCode = j is IJumpEntry jumpEntry
			? Projection<BC.Manifest.LoadSheet.LoadSheetProjection>.Instance[jumpEntry.LoadSheetID]?.EffectiveCode
			: null;
		// The needed ticket describes the card; when no ticket was used, the ticket ID is default,
		// which shows the error marker unless someone else pays or the usage is free.
		return RenderTicketInfo(j.NeededTicket,
			j.UsedTicket?.AdditionalInfo,
			j.UsedTicket?.LastPriceChangeDate ?? default,
			j.UsedTicket?.LastPriceChangeReason,
			j.UsedTicket?.Comment,
			j.UsedTicket?.TicketID ?? default,
			DeleteSingleTicket,
			loadSheetCode: loadSheetCode,
			transferInfoLine: transferRow,
			paymentTransferLine: paymentRow,
			otherPersonPaying: otherPersonPaying,
			isForFree: j.IsForFree
		);
	}

	/// <summary>
	/// Picks the date source by usage type: load sheet date, course start date or ground school
	/// class date. A missing projection entry gives DateOnly.MinValue, so that usage lands under
	/// year 1.
	/// </summary>
	public static DateOnly GetUsageDate(ServiceUsageEntry sue)
		=> sue switch
		{
			IJumpEntry j => Projection<BC.Manifest.LoadSheet.LoadSheetProjection>.Instance[j.LoadSheetID]?.Info.Date ?? default,
			CourseParticipationEntry c => Projection<BC.Webshop.Course.CourseProjection>.Instance[c.CourseID]?.CourseInfo.StartDate ?? default,
			GroundSchoolParticipationEntry g => Projection<BC.Manifest.GroundSchoolClass.GroundSchoolClassProjection>.Instance[g.GroundSchoolClassID]?.Date ?? default,
			_ => Log.Error(sue.GetType().FullName + " not implemented", default(DateOnly))
		};

	#region individual / group ticket rendering

	/// <summary>
	/// Helper for subclasses building grouping keys; the returned value tuple compares member-wise,
	/// so it works as a GroupBy key.
	/// </summary>
	protected (string Name, PriceInfo Price, DateOnly IssuanceDate, DateOnly NotUsableBefore) GetAdditionalInfoCharacteristics(TicketAdditionalInfo info)
		=> (info.Name?.ToString(), info.Price, info.IssuanceDate, info.NotUsableBefore);

	/// <summary>
	/// GroupBy keeps the order of first appearance, and groups are never empty, so all[0] is always
	/// present and is the earliest ticket in input order.
	/// </summary>
	private IEnumerable<(TicketEntry First, TicketEntry[] All)> GroupSimilarTickets(
		IEnumerable<TicketEntry> tickets,
		TicketTransferRenderMode mode
	)
	{
		return tickets
			.GroupBy(
				t => GetTicketGroupCharacteristics(t, mode),
				(key, values) =>
				{
					var all = values.ToArray();
					return (First: all[0], All: all);
				}
			);
	}

	/// <summary>
	/// Selects which side of a transfer relation must match the viewed person; the opposite side is
	/// the one displayed.
	/// </summary>
	protected enum TicketTransferRenderMode
	{
		NewOwner,
		PreviousOwner
	}

	/// <summary>
	/// A null ticketAction renders no buttons; otherwise the card ignores the ticket ID it is given
	/// and passes the whole group to ticketAction.
	/// </summary>
	public VNode RenderAvailableTicketList
	(
		IEnumerable<TicketEntry> availableTickets,
		Func<TicketEntry[], VNode> ticketAction
	)
	{
		return WrappingRow(
			from g in GroupSimilarTickets(availableTickets, TicketTransferRenderMode.NewOwner)
			select RenderGroupedTicket(g.First, g.All, ticketAction == null ? null : _ => ticketAction(g.All))
		);
	}

	/// <summary>
	/// The group size becomes the badge count, and the blueprint ticket supplies all displayed
	/// details.
	/// </summary>
	private VNode RenderGroupedTicket
	(
		TicketEntry ticketBlueprint,
		TicketEntry[] tickets,
		Func<AggregateID<BC.Manifest.Ticket.Ticket>, VNode> ticketAction,
		VNode transferInfoLine = null
	)
	{
		if (tickets.Length == 0)
			return null;
		return RenderTicketInfo(ticketBlueprint, ticketAction, tickets.Length, null, transferInfoLine);
	}

	/// <summary>
	/// Returns the side of the relation compared with the viewed person; an unknown mode gives a
	/// default ID.
	/// </summary>
	protected static AggregateID<BC.Person.Person> GetTransferModePerson(PersonTicketTransferRelation transfer, TicketTransferRenderMode mode)
		=> mode switch
		{
			TicketTransferRenderMode.PreviousOwner => transfer.PreviousOwner,
			TicketTransferRenderMode.NewOwner => transfer.NewOwner,
			_ => default
		};
	/// <summary>
	/// Mirror of GetTransferModePerson, returning the side whose name appears in the transfer line.
	/// </summary>
	protected static AggregateID<BC.Person.Person> GetInvertedTransferModePerson(PersonTicketTransferRelation transfer, TicketTransferRenderMode mode)
		=> mode switch
		{
			TicketTransferRenderMode.PreviousOwner => transfer.NewOwner,
			TicketTransferRenderMode.NewOwner => transfer.PreviousOwner,
			_ => default
		};
	/// <summary>
	/// Example: in NewOwner mode for a ticket owned by P, it takes the last relation whose NewOwner
	/// is P and shows its date, an exchange icon and the previous owner's name. PreviousOwner mode
	/// needs an explicit person ID, otherwise it returns a danger text.
	/// </summary>
	private static VNode RenderTransferLine(TicketEntry ticket, AggregateID<BC.Person.Person> personID = default, TicketTransferRenderMode mode = TicketTransferRenderMode.NewOwner)
	{
		if (ticket is not PersonTicketEntry pte) return null;
		if (mode == TicketTransferRenderMode.NewOwner && personID == default)
			personID = pte.Info.PersonID;
		if (personID == default)
			return DangerText("transfer render for previous owner needs a person ID");
		var transfer = (pte)?.TransferRelations.LastOrDefault(transfer => GetTransferModePerson(transfer, mode) == personID);
		if (transfer == null) return null;
		return Row(Styles.MultiTextRow,
			Text(transfer.Date.ToShortDateString()),
			Icon("fas fa-exchange-alt", faSize: true),
			Text(Projection<BC.Manifest.Person.PersonProjection>.Instance[GetInvertedTransferModePerson(transfer, mode)]?.NickLastName)
		);
	}

	/// <summary>
	/// Unpacks a TicketEntry for the full overload; without a supplied transfer line, it computes
	/// the NewOwner line from the ticket's own owner.
	/// </summary>
	public static VNode RenderTicketInfo
	(
		TicketEntry ticket,
		Func<AggregateID<BC.Manifest.Ticket.Ticket>, VNode> ticketAction = null,
		int badgeCount = 1,
		string loadSheetCode = null,
		VNode transferInfoLine = null
	)
	{
		if (transferInfoLine == null)
			transferInfoLine = RenderTransferLine(ticket, (ticket as PersonTicketEntry)?.Info.PersonID ?? default, TicketTransferRenderMode.NewOwner);
		return RenderTicketInfo(
			ticket.Info,
			ticket.AdditionalInfo,
			ticket.LastPriceChangeDate,
			ticket.LastPriceChangeReason,
			ticket.Comment,
			ticket.TicketID,
			ticketAction,
			badgeCount,
			loadSheetCode, transferInfoLine
		);
	}

	/// <summary>
	/// Lays out a card with three columns: ticket details, action buttons and a quantity badge.
	/// </summary>
	public static VNode RenderTicketInfo
	(
		BC.Manifest.Ticket.TicketInfo ticket,
		TicketAdditionalInfo additionalInfo,
		DateOnly lastPriceChange,
		string lastPriceChangeReason,
		string comment,
		AggregateID<BC.Manifest.Ticket.Ticket> ticketID,
		Func<AggregateID<BC.Manifest.Ticket.Ticket>, VNode> ticketAction = null,
		int badgeCount = 1,
		string loadSheetCode = null,
		VNode transferInfoLine = null,
		VNode paymentTransferLine = null,
		bool otherPersonPaying = false,
		bool isForFree = false
	)
	{
		// Codes longer than five characters get their own row above the details; shorter ones stay
		// inline. For example, a three-character code is inline and an eight-character code sits
		// on its own row.
		var loadSheetCodeIsSmall = loadSheetCode?.Length > 5;
		var (characteristic, note) = GetTicketRenderParts(ticket, additionalInfo);
		var noTicketSelected = ticketID == default;
		// A default ticket ID means a usage without a covering ticket; it is marked as an error
		// only when neither another person pays nor the usage is free.
		var showErrorMarker = noTicketSelected && !otherPersonPaying && !isForFree;
		var errorStyle = showErrorMarker ? PvStyles.ErrorTextMarker : null;
		var issuanceDate = additionalInfo?.IssuanceDate ?? default;
		var notUsableBefore = additionalInfo?.NotUsableBefore ?? default;
		return Row(PvStyles.TicketCard & errorStyle,
			// child 0 - ticket info column
			Col(BasicStyles.W100,
				!loadSheetCodeIsSmall ? null : Row(loadSheetCode),
				Row(Styles.MultiTextRow,
					loadSheetCodeIsSmall ? null : Text(loadSheetCode),
					Text(characteristic),
					issuanceDate == default ? null : ACL.UI.React.DOM.Text(issuanceDate.ToShortDateString()),
					isForFree
						? Text(BC.Tr.ForFree)
					    :  noTicketSelected || otherPersonPaying
							? null
							: Row(Text((additionalInfo?.Price?.GrossAmount ?? 0).ToCurrencyString()),
								lastPriceChange == default ? null : Icon("fas fa-cash-register", faSize: true)
									.WithTooltip(lastPriceChangeReason)
							  )
				),
				Text(additionalInfo?.Name),
				notUsableBefore == default ? null : Text(BC.Tr.NotUsableBefore(notUsableBefore.ToShortDateString())),
				Row(Styles.MultiTextRow, note),
				Text(comment),
					transferInfoLine,
					paymentTransferLine
			),
			// child 1 - buttons
			Col(PvStyles.ButtonsColumn,
				noTicketSelected || otherPersonPaying
					? null
					: ticketAction?.Invoke(ticketID)
			),
			// child 2 - quantity badge
			Col(PvStyles.BadgeCount,
				badgeCount == 1 ? null : ACL.UI.React.DOM.Text(badgeCount + "")
			)
		);
	}

	/// <summary>
	/// Formats the altitude in the manifest config's default unit, followed by that unit's label.
	/// </summary>
	private static string AltitudeString(Altitude altitude)
	{
		var unit = Projection<BC.Manifest.Config.ConfigProjection>.Instance.ManifestConfig.DefaultAltitudeUnit;
		return $"{altitude.ToString(unit)} {unit.I()}";
	}

	/// <summary>
	/// Returns a short type label and an optional detail note per ticket type. Switch arms are
	/// tested in order, so a type matching several arms takes the first. AFF and course notes are
	/// dropped when the full name equals the additional info name, to avoid showing it twice.
	/// Unknown types are logged and get the missing-translation label with no note.
	/// </summary>
	public static (string characteristic, VNode note) GetTicketRenderParts(TicketInfo ticket, TicketAdditionalInfo additionalInfo = null)
		=> ticket switch
		{
			UnlimitedSportJumpsTicket u => (BC.Tr.UnlimitedSportJumps, Fragment(
				Text($"{u.StartDate.ToShortDateString()} - {u.EndDate.ToShortDateString()}")
			)),
			UnlimitedJumpsTicket u => (BC.Tr.UnlimitedJumps, Fragment(
				Text($"{u.StartDate.ToShortDateString()} - {u.EndDate.ToShortDateString()}")
			)),
			AffTicket aff => (BC.Tr.Aff, Fragment(
				aff.AffJumpFullName == additionalInfo?.Name ? null : Text(aff.AffJumpFullName)
			)),
			TandemInstructorTrainingTicket t => (BC.Tr.Course, Fragment(
				Text(t.TandemTrainingJumpFullName)
			)),
			SportTicket s => (BC.Tr.Sport, Fragment(
				Text(AltitudeString(s.Altitude)),
				Text(s.Premium)
			)),
			ObserverTicket o => (BC.Tr.Observer, Fragment(
				Text(o.ObserverTypeFullName),
				Text(o.Premium)
			)),
			SpecialtyJumpTicket s => (BC.Tr.SpecialtyJump, Fragment(
				Text(s.SpecialtyJumpFullName),
				Text(s.Premium)
			)),
			PersonalTeamTicket p => (BC.Tr.Team, Fragment(
				Text(AltitudeString(p.Altitude)),
				Text(p.Premium)
			)),
			TeamTicket t => (BC.Tr.Team, Fragment(
				Text($"{t.TeamSize} {BC.Tr.Persons}"),
				Text(AltitudeString(t.Altitude)),
				Text(t.Premium)
			)),
			PerJumpGearRentalTicket g => (BC.Tr.PerJumpGearRental, null),
			DailyGearRentalTicket g => (BC.Tr.DailyGearRental, null),
			DailyGearRentalPackingTicket g => (BC.Tr.DailyGearRentalPacking, null),
			CourseTicketInfo c => (BC.Tr.Course, Fragment(
				c.CourseFullName == additionalInfo?.Name ? null : Text(c.CourseFullName)
			)),
			_ => Log.Error(ticket.GetType().FullName + " not implemented", (BC.Webshop.Translation.MissingTranslation, (VNode)null))
		};

	#endregion

	#region filters
	/// <summary>
	/// Builds one toggle button per non-null entry. Fewer than two entries clear the type filter as
	/// a side effect and render nothing.
	/// </summary>
	private VNode RenderTypeFilter()
	{
		var availableFilters = ServiceUserEntries.WhereNotNull().ToArray();

		if (availableFilters.Length < 2)
		{ // only displaying one option would just be noisy and doesn't prove useful
			TicketTypeFilter = TicketTypeFilter.None;
			return null;
		}

		// Clicks toggle the entry's flag with XOR: from JumpTicket, clicking Gear gives
		// JumpTicket|GearTicket, and clicking Jump afterwards leaves GearTicket.
		return Fragment(availableFilters
			.Select(Map)
			.Select(t =>
				Button(
					display: TicketTypeFilterT(t) + " " + (TicketTypeFilter.HasFlag(t)
							? " [X]"
							: null
					),
					type: TicketTypeFilter.HasFlag(t) ? ButtonType.Danger : ButtonType.Secondary,
					OnClick: () => TicketTypeFilter ^= t
				)
			)
		);
	}

	/// <summary>
	/// The enum default means "unset": one secondary button is shown for each other value. Once a
	/// value is set, only a danger button with [X] remains, and clicking it restores the default.
	/// </summary>
	private VNode RenderFilter<T>(T currentState, Action<T> setState, Func<T, string> localization)
		where T : struct, Enum
	{
		if (currentState.Equals(default(T)))
			return Row(Enum.GetValues<T>().Where(t => !t.Equals(default(T))).Select(t =>
				Button(localization(t),
					ButtonType.Secondary,
					() => setState(t)
				)
			));
		else
			return Button(localization(currentState) + " [X]",
				ButtonType.Danger,
				() => setState(default)
			);
	}

	/// <summary>
	/// Each filter value gets a translated label; an unlisted value goes to Log.MissingTranslation
	/// and its result is cast to string.
	/// </summary>
	private string PaidFilterT(PaidFilter value)
		=> (string)(value switch
		{
			PaidFilter.Paid => BC.Tr.Paid,
			PaidFilter.Unpaid => BC.Tr.Unpaid,
			_ => Log.MissingTranslation()
		});

	private string UsedFilterT(UsedFilter value)
		=> (string)(value switch
		{
			UsedFilter.Used => BC.Tr.Used,
			UsedFilter.Unused => BC.Tr.Unused,
			_ => Log.MissingTranslation()
		});
	private string VoidedFilterT(VoidedFilter value)
		=> (string)(value switch
		{
			VoidedFilter.Valid => BC.Tr.Valid,
			VoidedFilter.Voided => BC.Tr.Voided,
			_ => Log.MissingTranslation()
		});

	private string TicketTypeFilterT(TicketTypeFilter value)
		=> (string)(value switch
		{
			TicketTypeFilter.JumpTicket => BC.Tr.Jump,
			TicketTypeFilter.GearTicket => BC.Tr.Gear,
			TicketTypeFilter.CourseTicket => BC.Tr.Course,
			_ => Log.MissingTranslation()
		});


	/// <summary>
	/// Maps an entry's runtime type to its type-filter flag; unknown types are logged and map to
	/// None.
	/// </summary>
	private TicketTypeFilter Map(IServiceUserEntry sue)
		=> sue switch
		{
			PersonEntry => TicketTypeFilter.JumpTicket,
			PersonGearEntry => TicketTypeFilter.GearTicket,
			PersonCourseEntry => TicketTypeFilter.CourseTicket,
			_ => Log.Error(sue.GetType().FullName + " not implemented", TicketTypeFilter.None)
		};

	/// <summary>
	/// Shared base for bulk dialogs: Close dismisses the dialog, and subclasses act on the first
	/// Count.Value tickets of the array.
	/// </summary>
	protected abstract class BulkTicketAction
	{
		protected Action Close { get; }
		protected EditField<int> Count { get; }
		protected TicketEntry[] Tickets { get; }

		public BulkTicketAction(Action close, TicketEntry[] tickets)
		{
			Close = close;
			Tickets = tickets;
			// Count starts at 1 and is flagged "too many tickets" when above the array length
			// (e.g. 4 for 3 tickets); the Take calls in subclasses yield no commands for zero or
			// less.
			Count = new EditField<int>(
				() => 1,
				int.Parse,
				i => i > tickets.Length ? new ErroneousState(true, "too many tickets") : ErroneousState.False
			);
		}

		public abstract VNode Render();
	}

	/// <summary>
	/// Voids tickets with a shared reason; both callbacks given to CommandAction close the dialog.
	/// </summary>
	protected class BulkDelete : BulkTicketAction
	{
		protected EditField<string> Reason { get; }
			= new(() => null, s => s);

		public BulkDelete(Action close, TicketEntry[] tickets) : base(close, tickets)
		{
		}

		public override VNode Render()
		{
			var buttons = new[]
			{
				Button(T.Cancel, ButtonType.LightNeutral, Close),
				Button(T.Delete, ButtonType.Warning,
					() => new CommandAction(new BatchCommand(true, VoidCommands()),
						_ => Close(),
						Close
					)
				)
			};
			return Modal(true, T.Delete,
				() => Row(Count.Render(BC.Tr.Count), Reason.Render(T.DeletionReason)), buttons);
		}

		/// <summary>
		/// Takes tickets in array order and makes one VoidTicket each, all sent in a single
		/// BatchCommand.
		/// </summary>
		private ICommand[] VoidCommands()
			=> (from t in Tickets.Take(Count.Value)
			    select new VoidTicket(t.TicketID, Reason.Value)
			   ).ToArray();
	}

	protected class BulkTransferToSystem : BulkTicketAction
	{
		/// <summary>
		/// Null until chosen in the search dropdown; the transfer button gets Destination != null
		/// as its last argument, so its state follows this choice.
		/// </summary>
		private TransferSystemEntry Destination;

		public BulkTransferToSystem(Action close, TicketEntry[] tickets) : base(close, tickets)
		{
		}

		public override VNode Render()
		{
			var buttons = new[]
			{
				Button(T.Cancel, ButtonType.LightNeutral, Close),
				Button(BC.Tr.Transfer_VERB, ButtonType.Warning,
				 () => new CommandAction(
					new BatchCommand(true, TransferCommands()),
				_ => Close(), Close)
				, Destination != null)
			};
			// After a system is chosen, its name and an [x] that clears the choice replace the
			// dropdown, which matches systems by name.
			return Modal(true, BC.Tr.Transfer_VERB,
				() => Row(Count.Render(BC.Tr.Count),
					Destination is not null
						? Row(Text(Destination.Info.Name), Text("[x]", () => Destination = null))
						: DropdownSearchComponent<TransferSystemEntry>.Use(
							"_location",
							Projection<TransferSystemProjection>.Instance,
							(e, search) => SearchQuery.FromString(search).Matches(new[] { e.Info.Name }),
							e => Text(e.Info.Name),
							e => Destination = e,
							PopperComponent.Placement.BottomStart
						)
					),
					buttons);
		}

		/// <summary>
		/// A missing destination sends the default system ID.
		/// </summary>
		private ICommand[] TransferCommands()
			=> (from t in Tickets.Take(Count.Value)
			    select new TransferTicketToOtherSystem(
				    ticketId: t.TicketID,
				    otherWebshopID: Destination?.TransferSystemID ?? default
			    )).ToArray();
	}

	/// <summary>
	/// Sets a new gross price on the first Count tickets while keeping each ticket's own VAT
	/// percentage.
	/// </summary>
	protected class BulkPriceChange : BulkTicketAction
	{
		protected EditField<decimal> NewPrice { get; }
		protected EditField<string> Reason { get; }
			= new(() => null, s => s);

		public BulkPriceChange(Action close, TicketEntry[] tickets) : base(close, tickets)
		{
			// The initial price comes from the first ticket, so the array must hold at least one
			// ticket; a null price starts the field at 0.
			var referencePrice = tickets[0].AdditionalInfo.Price;
			NewPrice
				= new EditField<decimal>(
					() => referencePrice?.GrossAmount ?? 0,
					PriceInfo.MoneyRoundingFromString,
					ErroneousState.NoNegativeNumber
				);
		}

		public override VNode Render()
		{
			var buttons = new[]
			{
				Button(T.Cancel, ButtonType.LightNeutral, Close),
				Button(BC.Tr.ChangePrice, ButtonType.Warning,
					() => new CommandAction(new BatchCommand(true, PriceChangeCommands()), _ => Close(), Close)
				)
			};
			return Modal(true, BC.Tr.ChangePrice,
				() => Row(Count.Render(BC.Tr.Count), NewPrice.Render(BC.Tr.SetOverridePrice), Reason.Render(BC.Tr.Reason)),
				buttons);
		}

		/// <summary>
		/// Each command rebuilds the price from the entered gross amount and that ticket's VAT
		/// percent, using 0 when the ticket has no price.
		/// </summary>
		private ICommand[] PriceChangeCommands()
			=> (from t in Tickets.Take(Count.Value)
			    select new ChangeTicketPrice(
				    t.TicketID, PriceInfo.FromGross(NewPrice.Value,
					    t.AdditionalInfo.Price?.VatPercent ?? 0
				    ),
				    Reason.Value)
			   ).ToArray();
	}
	#endregion
}
