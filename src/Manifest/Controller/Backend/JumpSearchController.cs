/*
 * Builds a backend view that lists jumps from load sheets, grouped by date, with an optional date
 * range, jump or jumper type filters and one of three narrowing modes: a fixed person, a fixed
 * team, or a text search. Clicking a jumper's card narrows the list to that person. Render first
 * keeps whole loads that have at least one matching jump. RenderLoad then applies the same tests
 * to each jumper. RenderDate adds a date heading above each day's jumpers, and the output is
 * capped by a count that grows by 100 each time Show more is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using ACL.Units;
using MainApp.Manifest.Export;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Person;
using BC.Team;
using JumpType = BC.LoadSheet.JumpType;

namespace MainApp.Manifest.Controller.Backend;

/// <summary>
/// Searches and lists jumps by date, jump type, jumper type, person or team.
/// </summary>
class JumpSearchController
{
	/// <summary>
	/// Used only when no person or team filter applies, and replaced on each change of the search
	/// input.
	/// </summary>
	private SearchQuery SearchQuery = SearchQuery.Empty;
	/// <summary>
	/// Set by clicking a jumper card and cleared by the X button; while set, the header shows the
	/// person's name instead of the search input.
	/// </summary>
	private AggregateID<Person>? PersonFilter;
	/// <summary>
	/// Caps how many rendered nodes appear, counting date headings as well as jumper cards.
	/// </summary>
	private int DisplayCount;

	/// <summary>
	/// A default ID for both arguments means neither single-entity mode is on.
	/// </summary>
	public JumpSearchController(AggregateID<Person> singlePersonModeID = default, AggregateID<Team> singleTeamModeID = default)
	{
		this.SinglePersonModeID = singlePersonModeID;
		this.SingleTeamModeID = singleTeamModeID;
		this.DisplayCount = 100;
	}

	public enum JumpFilterMode
	{
		None,
		JumpType,
		JumperType,
	}

	public EditField<JumpFilterMode> JumpFilter { get; } = new(() => JumpFilterMode.None);
	public EditField<JumpType> CurrentJumpTypeFilter { get; } = new(() => JumpType.Fun);
	public EditField<JumperType> CurrentJumperTypeFilter { get; } = new(() => JumperType.DashTwo);
	public EditField<SportjumperType> CurrentSportJumperTypeFilter { get; } = new(() => SportjumperType.Discount);

	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, this is true for the Fun jump type under the jump
	/// type filter, or for the DashTwo jumper type under the jumper type filter.
	/// </summary>
	private bool SportJumperTypeFilterActive => JumpFilter.Value == JumpFilterMode.JumpType && CurrentJumpTypeFilter.Value == JumpType.Fun ||
	                                            JumpFilter.Value == JumpFilterMode.JumperType && CurrentJumperTypeFilter.Value == JumperType.DashTwo;

	public DateFilter DateFilter { get; } = new(DateFilter.RangeMode.Year);
	public AggregateID<Person> SinglePersonModeID { get; }
	public AggregateID<Team> SingleTeamModeID { get; }
	/// <summary>
	/// In either single-entity mode the header hides the search input and person filter, and jumper
	/// cards cannot be clicked.
	/// </summary>
	public bool IsInSingleEntityFilterMode => this.SinglePersonModeID != default || this.SingleTeamModeID != default;


	/// <summary>
	/// Each type picker appears only for its filter mode, and the sport jumper picker offers only
	/// the types enabled in the manifest config.
	/// </summary>
	public VNode RenderHeader()
	{
		return DOM.Row(
			this.DateFilter.Render(),
			this.IsInSingleEntityFilterMode ? null :
			this.PersonFilter is null ?
				DOM.SearchInput(T.Filter, this.SearchQuery.Query, s => this.SearchQuery = s) :
				DOM.Fragment(
					DOM.H2(Projection<PersonProjection>.Instance[this.PersonFilter.Value]?.NickLastNameOrganization),
					DOM.IconButton("fas fa-dollar-sign", () => Session.Instance.BackendController.GoToCheckout(this.PersonFilter!.Value), BasicStyles.DangerText),
					DOM.IconButton(DOM.IconButtonType.x, () => this.PersonFilter = null)),
			DOM.EnumPicker(this.JumpFilter, f => f switch
			{
				JumpFilterMode.None => InternationalString.T("No type filter", "Kein Typenfilter"),
				JumpFilterMode.JumpType => BC.Tr.JumpType,
				JumpFilterMode.JumperType => BC.Tr.JumperType,
			}),
			this.JumpFilter.Value != JumpFilterMode.JumpType ? null : DOM.EnumPicker(this.CurrentJumpTypeFilter, f => MainApp.Manifest.TranslationExtensions.JumpTypeTranslation.T(f)),
			this.JumpFilter.Value != JumpFilterMode.JumperType ? null : DOM.EnumPicker(this.CurrentJumperTypeFilter, f => MainApp.Manifest.TranslationExtensions.JumperTypeTranslation.T(f)),
			!this.SportJumperTypeFilterActive ? null : DOM.EnumPicker(this.CurrentSportJumperTypeFilter, f => MainApp.Manifest.TranslationExtensions.JumperTypeTranslation.T(f), enabledValues: Projection<ConfigProjection>.Instance.ManifestConfig.GetEnabledSportjumperTypes())
		);
	}

	/// <summary>
	/// A tandem student counts as this person when the dates of birth match and either an email
	/// address or both the first and last name match. For example, an equal email with an unset
	/// date of birth gives false.
	/// </summary>
	private bool MatchesTandem(PersonProjection.PersonEntry? person, TandemStudentInfo? tandem)
	{
		if (person == null || tandem == null)
			return false;

		var firstNameEquals = TandemStringMatches(person.Info.FirstName, tandem.FirstName);
		var lastNameEquals = TandemStringMatches(person.Info.LastName, tandem.LastName);

		var dateOfBirthEquals = DateOfBirthMatches(person.Info.DateOfBirth, tandem.DateOfBirth);

		var emailAddressEquals = person.EmailAddresses.Any(e => TandemStringMatches(e.Info.Address, tandem.EmailAddress));

		return emailAddressEquals && dateOfBirthEquals || (firstNameEquals && lastNameEquals && dateOfBirthEquals);
	}

	public VNode Render()
	{
		// A fixed single person takes precedence over the clicked person filter; if neither is
		// set, filterID stays default and person lookup has no target.
		var filterID = this.SinglePersonModeID != default ? this.SinglePersonModeID : this.PersonFilter ?? default;
		var person = Projection<PersonProjection>.Instance[filterID];
		// These are load-level tests: a load passes if any of its jumps matches, so RenderLoad
		// must filter its jumpers again.
		var nodes = LinqExtensions.ConditionalWhere(LinqExtensions.ConditionalWhere(LinqExtensions.ConditionalWhere(
				Projection<LoadSheetProjection>.Instance.Where(l => this.DateFilter.IsInRange(l.Info.Date)), this.JumpFilter.Value == JumpFilterMode.JumpType, l => l.Jumps.Any(j => j.GetJumpType() == this.CurrentJumpTypeFilter.Value)),
				this.JumpFilter.Value == JumpFilterMode.JumperType, l => l.Jumps.Any(j => l.GetJumpersOfJump(j.JumpID).Any(e => e.JumperType == this.CurrentJumperTypeFilter.Value))),
				this.SportJumperTypeFilterActive, l => l.Jumps.OfType<SportJumpInfo>().Any(s => s.Type == this.CurrentSportJumperTypeFilter.Value));
		if (filterID != default)
			nodes = nodes.Where(l => l.GetJumpers().Contains(filterID) || l.Jumps.OfType<TandemJumpInfo>().Any(t => this.MatchesTandem(person, t.Student)));
		else if (this.SingleTeamModeID != default)
			nodes = nodes.Where(l => l.Jumps.OfType<TeamJumpInfo>().Any(tj => tj.TeamID == this.SingleTeamModeID));
		else
			nodes = nodes.Where(this.SearchQuery.Matches);

		// The flattened sequence is lazy, so only as many loads are rendered as the cap requires.
		var rendered = Extensions.ToArray(
			nodes.GroupBy(l => l.Info.Date).OrderByDescending(g => g.Key).SelectMany(g => this.RenderDate(g, filterID, person)),
			this.DisplayCount, out var hasMore);

		return DOM.Div(ACL.NUI.Styles.PL4,
			DOM.Fragment(rendered),
			!hasMore ? null : DOM.Button(BC.Tr.ShowMore, DOM.ButtonType.Vibrant, () => this.DisplayCount += 100));
	}

	/// <summary>
	/// The heading is yielded just before the first jumper node, so a date whose loads yield no
	/// jumpers after filtering gets no heading.
	/// </summary>
	private IEnumerable<VNode> RenderDate(IGrouping<DateOnly, LoadSheetEntry> group, AggregateID<Person> filterID, PersonProjection.PersonEntry? person)
	{
		var nodes = group
			.OrderBy(l => l.ProjectedStartTime)
			.SelectMany(l => this.RenderLoad(l, filterID, person));

		var returnedHeader = false;
		foreach (var node in nodes)
		{
			if (!returnedHeader)
			{
				returnedHeader = true;
				yield return DOM.H2(group.Key.ToShortDateString());
			}

			yield return node;
		}
	}

	private IEnumerable<VNode> RenderLoad(LoadSheetEntry load, AggregateID<Person> filterID, PersonProjection.PersonEntry? person)
	{
		var loadCode = load.EffectiveCode;
		// These are the per-jumper forms of the load tests in Render; a jumper with no Jumper
		// fails any active type test.
		var jumpers = LinqExtensions.ConditionalWhere(LinqExtensions.ConditionalWhere(LinqExtensions.ConditionalWhere(
				load.GetSortedJumpers(), this.JumpFilter.Value == JumpFilterMode.JumpType, w => w.Jumper?.Jump.GetJumpType() == this.CurrentJumpTypeFilter.Value),
			this.JumpFilter.Value == JumpFilterMode.JumperType, w => w.Jumper?.JumperType == this.CurrentJumperTypeFilter.Value),
			this.SportJumperTypeFilterActive, w => (w.Jumper?.Jump as SportJumpInfo)?.Type == this.CurrentSportJumperTypeFilter.Value);
		if (filterID != default)
			jumpers = jumpers.Where(w => IsFilteredPerson(w, filterID) || w.Jumper?.JumperType == JumperType.TandemPassenger && this.MatchesTandem(person, (w.Jumper?.Jump as TandemJumpInfo)?.Student));
		else if (this.SingleTeamModeID != default)
			jumpers = jumpers.Where(w => (w.Jumper?.Jump as TeamJumpInfo)?.TeamID == this.SingleTeamModeID);
		else
			jumpers = jumpers.Where(w => w.Jumper?.Person != null && this.SearchQuery.Matches(w));
		return jumpers.Select(w => this.RenderJumper(w, loadCode));
	}

	/// <summary>
	/// A missing person yields the default ID, which cannot match here because callers check that
	/// filterID is not default.
	/// </summary>
	static bool IsFilteredPerson(JumperWrapper wrapper, AggregateID<Person> personID) => (wrapper.Jumper?.Person?.PersonID ?? default) == personID;

	private VNode RenderJumper(JumperWrapper wrapper, string loadCode)
	{
		var person = wrapper.Jumper?.Person as PersonProjection.PersonEntry;
		var mc = Projection<ConfigProjection>.Instance.ManifestConfig;
		var unit = mc.DefaultAltitudeUnit;

		// Cards can be clicked only outside single-entity mode, with a linked person and no person
		// filter already set.
		var isClickable = !this.IsInSingleEntityFilterMode && person is not null && this.PersonFilter is null;
		var style = isClickable ? BasicStyles.SelectableCardChild : BasicStyles.CardChild;
		var onClick = isClickable ? (Action)(() => this.PersonFilter = person!.PersonID) : null;

		return DOM.Div(style, onClick,
			DOM.Row(
				DOM.Text(loadCode, BasicStyles.W5C),
				DOM.Text(wrapper.Jumper?.Person?.NickLastNameOrganization, BasicStyles.W20C),
				DOM.Text(wrapper.Jumper?.Person?.Info.DateOfBirth.NUllIfDefault()?.ToShortDateString(), BasicStyles.W6C),
				DOM.Text(wrapper.Jumper?.Person?.EmailAddress, BasicStyles.W20C),
				DOM.Text(wrapper.Jumper?.Person?.PhoneNumber, BasicStyles.W10C)),
			DOM.Row(
			DOM.Div(BasicStyles.W5C,
				wrapper.IsRideDown ? DOM.Text(BC.Tr.RideDown, BasicStyles.DangerText) : null),
			DOM.Text($"{wrapper.Jumper?.Jump.JumpAltitude.ToString(mc.DefaultAltitudeUnit)}{UnitTranslations.I(unit)}", BasicStyles.W6C),
			DOM.Text(wrapper.Jumper is null ? null : MainApp.Manifest.TranslationExtensions.JumperTypeTranslation.T(wrapper.Jumper.JumperType), BasicStyles.W14C),
			DOM.Div(BasicStyles.W20C,
				wrapper.Jumper?.Jump switch
				{
					SportJumpInfo s =>
						DOM.Row(Styles.MultiTextRow,
							DOM.Text(MainApp.Manifest.TranslationExtensions.JumperTypeTranslation.T(s)),
							DOM.Text(MainApp.Manifest.TranslationExtensions.SportjumperDiscountTypeTranslation.IWithNull(s.Discount))),
					SpecialtyJumpInfo s => DOM.Text(s.FullName),
					AffJumpInfo a =>
						DOM.Row(Styles.MultiTextRow,
							DOM.Text(a.FullName),
							wrapper.Jumper.JumperType != JumperType.AffInstructor ? null : DOM.Fragment(a.InstructorInfo.Instructors.Select(i => RenderStaffMember(i.PersonID, "I:")))),
					TandemInstructorTrainingJumpInfo t =>
						DOM.Row(Styles.MultiTextRow,
							DOM.Text(t.FullName),
							wrapper.Jumper.JumperType != JumperType.TandemInstructorTraining ? null : DOM.Fragment(t.InstructorInfo.Instructors.Select(i => RenderStaffMember(i.PersonID, "I:")))),
					TandemJumpInfo t =>
						DOM.Row(Styles.MultiTextRow,
							DOM.Text(MainApp.Manifest.TranslationExtensions.JumperTypeTranslation.I(t.TandemLevel)),
							wrapper.Jumper.JumperType != JumperType.TandemPassenger ? null : DOM.Fragment(
								RenderStaffMember(t.Instructor.PersonID, "I:"), RenderStaffMember(t.Videographer.PersonID, "V:"))),
					TeamJumpInfo tj =>
						DOM.Row(Styles.MultiTextRow, DOM.Text(Projection<TeamProjection>.Instance[tj.TeamID]?.Info.Name)),
					_ => null
				}
			),
			wrapper.IsRideDown ? DOM.Text(MainApp.Manifest.TranslationExtensions.RideDownTypeTranslation.T(wrapper.RideDownType), BasicStyles.DangerText & BasicStyles.W15C) : null
			));
	}

	/// <summary>
	/// A blank tandem value never matches. Otherwise both values are trimmed and compared ignoring
	/// case, so " Anna " matches "anna", while a null person value fails.
	/// </summary>
	static bool TandemStringMatches(string? personString, string? tandemString)
	{
		if (string.IsNullOrWhiteSpace(tandemString))
			return false;

		return string.Equals(tandemString.Trim(), personString?.Trim(), StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// An unset date on either side counts as no match rather than as equal.
	/// </summary>
	static bool DateOfBirthMatches(DateOnly personDOB, DateOnly tandemDOB)
	{
		if (tandemDOB == default || personDOB == default)
			return false;

		return personDOB == tandemDOB;
	}

	/// <summary>
	/// An unset staff ID renders nothing, so a tandem without a videographer shows only the
	/// instructor.
	/// </summary>
	static VNode? RenderStaffMember(AggregateID<Person> personID, string label) => personID == default ? null : DOM.Text($"{label} {Projection<PersonProjection>.Instance[personID]?.NickLastName}");
}
