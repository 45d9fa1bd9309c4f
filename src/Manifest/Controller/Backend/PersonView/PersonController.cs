/*
 * Shows a backend list that mixes manifest person entries with imported JumpRun customers,
 * filtered by a search query and an account filter, then sorted and paged. UpdateFilter rebuilds
 * CachedResults from both sources whenever the search, filter, sort, balance checkbox or an edited
 * person changes. Render only turns that cache into cards and caps how many are shown. Clicking a
 * card opens one of two modals: a PersonForm for a person or a JumpRunImportForm for a customer,
 * each held in its own field until closed.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI;
using ACL.UI.React;
using BC;
using BC.Billing.Account;
using BC.JumpRunAccount;
using BC.Manifest.Config;
using BC.Manifest.Person;
using static BC.Manifest.Person.PersonProjection;
using BC.Manifest.Ticket;
using BC.Person;
using BC.PersonAttendance;
using JRImport;
using MainApp.Manifest.Controller.Backend.PersonView.JumpRunImport;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using Newtonsoft.Json;
using Tr = BC.Tr;
using static ACL.NUI.Styles;
using static ACL.MUI.BasicStyles;
using static ACL.MUI.MarkerStyles;
using System;
using System.Collections.Generic;
using System.Linq;
using BC.PersonAttendance.Command;

namespace MainApp.Manifest.Controller.Backend.PersonView;

internal class PersonController
{
	private SearchQuery SearchQuery = SearchQuery.Empty;

	/// <summary>
	/// Serves as both the initial page size and the amount each show more or show less click adds
	/// or removes.
	/// </summary>
	const int SHOW_MORE_STEP_SIZE = 40;

	/// <summary>
	/// Grows and shrinks in steps of 40, for example 40, 80, 120, and is passed to ToArray to cap
	/// the rendered cards.
	/// </summary>
	private int ShowCount = SHOW_MORE_STEP_SIZE;

	private EditField<SortBy> SortBy = new EditField<SortBy>(() => MainApp.Manifest.Controller.Backend.PersonView.SortBy.LastName);

	private BoolEditField ReverseSortDirection = new BoolEditField(() => false);

	private PersonForm CurrentlyEditedPerson;

	private JumpRunImportForm CurrentlySelectedJR;

	/// <summary>
	/// Decides which sources UpdateFilter concatenates and which header filter button is drawn as
	/// selected.
	/// </summary>
	private AccountFilter AccountFilter;

	private bool JRWithBalance;

	/// <summary>
	/// JumpRun filter buttons are offered only while a customer list has been loaded; UpdateFilter
	/// uses the same null case to fall back to no customers.
	/// </summary>
	private static bool JREnabled => Customer.List is not null;

	public PersonController()
	{
		// Sort changes must rebuild the cache, because Render reuses CachedResults and never
		// reorders them itself.
		SortBy.ValueChanged += (a, b) => UpdateFilter();
		ReverseSortDirection.ValueChanged += (a, b) => UpdateFilter();
	}

	/// <summary>
	/// Holds PersonEntry and JRImport.Customer objects side by side and stays null until the first
	/// Render or filter change fills it.
	/// </summary>
	private object[] CachedResults;

	public VNode RenderHeader()
	{
		// The balance checkbox and the customer list's last-modified time appear only for filters
		// that include JumpRun accounts.
		return Row(ItemsCenter,
			Button(T.Add, ButtonType.Positive, () => CurrentlyEditedPerson = new PersonForm()),
			SearchInput(T.Search, SearchQuery.Query, s =>
			{
				SearchQuery = s;
				UpdateFilter();
			}
			, MR4),
			!JREnabled ? null : Fragment(
			RenderFilterButton(InternationalString.T("Active accounts", "Aktive Accounts"), AccountFilter.ManifestAccounts, OrderStyles.Left),
			RenderFilterButton(InternationalString.T("Unsettled JR accounts", "Nicht-importierte JR Accounts"), AccountFilter.UnsettledJRAccounts),
			RenderFilterButton(InternationalString.T("Settled JR accounts", "Importierte JR Accounts"), AccountFilter.SettledJRAccounts),
			RenderFilterButton(InternationalString.T("All", "Alle"), AccountFilter.All, style: OrderStyles.Right)),
			AccountFilter switch
			{
				AccountFilter.UnsettledJRAccounts or AccountFilter.SettledJRAccounts or AccountFilter.All =>
					Fragment(
						DOM.CheckBox(InternationalString.T("with balance", "mit Guthaben") , () => JRWithBalance, (b) => { JRWithBalance = b; UpdateFilter(); }),
						Text((JRImport.Customer.LastModified == default ? default : ACL.Sys.Time.ToTimeZone(JRImport.Customer.LastModified)).ToString("g"), ML4 & P2 & TextGray500 & FontLight)
					),
				_ => null,
			},
			DOM.EnumPicker(SortBy, EnumTranslations.T),
			ReverseSortDirection.Render(Tr.ReverseSortDirection));
	}

	/// <summary>
	/// These are the values a search query is matched against for a customer; a missing birthdate
	/// yields null.
	/// </summary>
	private IEnumerable<string> GetJRProperties(JRImport.Customer c)
	{
		yield return c.FirstName;
		yield return c.LastName;
		yield return c.JumpRunNo.ToString();
		yield return c.EMail;
		yield return c.Phone;
		yield return c.Birthdate?.ToString("d");
	}

	public VNode Render()
	{
		// The cache is computed lazily, so the first render triggers the initial search.
		if(CachedResults == null) UpdateFilter();
		// Null nodes are dropped, then the array is cut to ShowCount, and more reports whether
		// entries were left out.
		var nodes = (CachedResults ?? []).Select(o => o switch
		{
			PersonEntry pe => RenderPersonCard(pe, e => CurrentlyEditedPerson = new PersonForm(e)),
			JRImport.Customer jr => RenderJRCard(jr),
			_ => Log.Error<VNode>("not implemented")
		}).WhereNotNull().ToArray(ShowCount, out var more);

		return Div(
			RenderOnlyModal(),
			Modal(CurrentlySelectedJR is not null, render: () => CurrentlySelectedJR?.Render(), size: ModalSize.ExtraLarge, close: () => CurrentlySelectedJR = null),
			WrappingRow(GapX2 & GapY2 & P4,
				Fragment(nodes),
				more ? Button(Tr.ShowMore, ButtonType.Ternary, () => ShowCount += SHOW_MORE_STEP_SIZE) : null,
				nodes.Length > SHOW_MORE_STEP_SIZE ? Button(Tr.ShowLess, ButtonType.Ternary, () => ShowCount -= SHOW_MORE_STEP_SIZE) : null
			)
		);
	}

	private void UpdateFilter()
	{
		var p = Projection<PersonProjection>.Instance.Where(SearchQuery.Matches);

		// With balance keeps only unsettled customers with a nonzero total; the settled and
		// unsettled filters then narrow further, and a missing list becomes empty.
		var jr = JRImport.Customer.List?
			.Where(c => SearchQuery.Matches(c, GetJRProperties))
			.ConditionalWhere(JRWithBalance, c => c.TotalBalance != 0 && !IsSettled(c))
			.ConditionalWhere(AccountFilter == AccountFilter.UnsettledJRAccounts, c => !IsSettled(c))
			.ConditionalWhere(AccountFilter == AccountFilter.SettledJRAccounts, IsSettled)
			?? Array.Empty<JRImport.Customer>();
		IEnumerable<object> c = Array.Empty<object>();

		// ManifestAccounts adds persons only, the two JumpRun filters add customers only, and All
		// adds both.
		if (AccountFilter is AccountFilter.ManifestAccounts or AccountFilter.All)
		{
			c = c.Concat(p);
		}
		if (AccountFilter is AccountFilter.UnsettledJRAccounts or AccountFilter.SettledJRAccounts or AccountFilter.All)
		{
			c = c.Concat(jr);
		}

		// Materialising once here keeps sorting out of Render, since some sort keys query
		// projections for every item.
		CachedResults = OrderCollection(c).ToArray();
	}

	internal static bool IsSettled(JRImport.Customer c) => Projection<JumpRunAccountProjection>.Instance.IsSettled(c.JumpRunNo);

	private bool matchesSearch(JRImport.Customer c) => SearchQuery.Matches(c, GetJRProperties);

	/// <summary>
	/// Both item types get a key for every sort option so they can sit in one ordering; customers
	/// sort with a default creation date and zero tickets, and their balance comes from the import.
	/// </summary>
	private object OrderBy(object o) => o is PersonEntry p
		? SortBy.Value switch
		{
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.LastName => p.Info.LastName,
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.FirstName => p.Info.FirstName,
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.CreationDate => p.CreatedAt,
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.TicketCount => Projection<TicketProjection>.Instance.GetPersonEntries(p.PersonID).Sum(e => e.AvailableTicketCount),
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.AccountBalance => Projection<AccountProjection>.Instance[new PersonAccountOwner(p.PersonID)]?.Balance ?? 0,
			_ => Log.Error<object>($"{SortBy.Value} not implemented")
		}
		: o is JRImport.Customer jr
		? SortBy.Value switch
		{
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.LastName => jr.LastName,
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.FirstName => jr.FirstName,
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.CreationDate => default(DateTimeOffset),
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.TicketCount => 0,
			MainApp.Manifest.Controller.Backend.PersonView.SortBy.AccountBalance => jr.TotalBalance,
			_ => Log.Error<object>($"{SortBy.Value} not implemented")
		}
		: Log.Error<object>(o.GetType().FullName + " not implemented");

	private IEnumerable<object> OrderCollection(IEnumerable<object> collection) =>
		ReverseSortDirection.Value
		? collection.OrderByDescending(OrderBy)
		: collection.OrderBy(OrderBy);

	/// <summary>
	/// Static so other views can reuse the card; nickname, flag, disabled icon and optional contact
	/// fields are shown only when present and not hidden by config.
	/// </summary>
	public static VNode RenderPersonCard(PersonEntry e, Action<PersonEntry> onClick)
	{
		var columns = Projection<ConfigProjection>.Instance.ProgramConfig.PersonController.TableColumns;
		return DOM.Div(
			SelectableCardChild & W80,
			() => onClick(e),
			DOM.Row(
				ItemsBaseline & GapX2,
				String.IsNullOrWhiteSpace(e.Info.Nickname) ? null : DOM.Text(e.Info.Nickname),
				DOM.Text(e.FirstNameLastName, FontBold & MRAuto),
				e.FlagInfo == null ? null : DOM.Icon("fas fa-flag", e.FlagInfo.BlockManifesting ? TextRed500 : TextOrange300),
				e.IsEnabled ? null : DOM.Icon("fas fa-ban", TextRed500)
			),
			DOM.WrappingRow(
				ItemsBaseline & GapX2,
				e.Info.DateOfBirth != default ? DOM.Text(e.Info.DateOfBirth.ToShortDateString()) : null,
				columns.HideEmailAddress || String.IsNullOrWhiteSpace(e.EmailAddress) ? null : DOM.Text(e.EmailAddress),
				columns.HidePhoneNumber || String.IsNullOrWhiteSpace(e.PhoneNumber) ? null : DOM.Text(e.PhoneNumber)
			)
		);
	}

	/// <summary>
	/// Settled customers show the settled marker in place of their balance; clicking opens the
	/// import form for that customer.
	/// </summary>
	private VNode RenderJRCard(Customer c) =>
		DOM.Div(SelectableCardChild & W80 & BgAmber300, () => CurrentlySelectedJR = new(c),
		Row(FontBold & GapX2,
		DOM.Text(c.FirstName),
		DOM.Text(c.LastName)),
		Row(
		DOM.Text(c.EMail),
		DOM.Text(c.Phone, MLAuto)),
		Row(
		DOM.Text(c.JumpRunNo.ToString()),
		DOM.Text(Projection<JumpRunAccountProjection>.Instance.IsSettled(c.JumpRunNo) ? "_settled" : c.TotalBalance.ToCurrencyString(), MLAuto)));

	public VNode RenderOnlyModal()
	{
		// required as Modal requires a canActivate flag so it can animate closing the modal
		var form = CurrentlyEditedPerson;
		var canActivate = CurrentlyEditedPerson != null;
		// Saving in the form replaces the edited form and rebuilds the list so changes appear in
		// the cards.
		return DOM.Modal(canActivate, $"{T.Edit} {CurrentlyEditedPerson?.Name}", () =>
			CurrentlyEditedPerson?.Render(form =>
			{
				CurrentlyEditedPerson = form;
				UpdateFilter();
			})
		, size: ModalSize.ExtraLarge, close: () => CurrentlyEditedPerson = null, renderExtraButtons: RenderExtraModalButtons(CurrentlyEditedPerson));
	}

	public VNode RenderOnlyModalOpenButton(PersonEntry person) =>
		IconButton(IconButtonType.Edit, () => CurrentlyEditedPerson = new PersonForm(person), enabled: true);

	/// <summary>
	/// Resolves the person at click time and does nothing if the ID is not in the projection.
	/// </summary>
	public VNode RenderOnlyModalOpenButton(AggregateID<Person> personID) =>
		IconButton(IconButtonType.Edit, () =>
		{
			var person = ACL.ES.Projection<PersonProjection>.Instance[personID];
			if (person is null) return;
			CurrentlyEditedPerson = new PersonForm(person);
		}, enabled: true);

	private ACL.UI.React.VNode[] RenderExtraModalButtons(PersonForm form)
	{
		// Without a form or with a default ID, no extra buttons are offered.
		var personID = form?.Entry.PersonID ?? default;
		if (personID == default) return null;

		var attendance = ACL.ES.Projection<PersonAttendanceProjection>.Instance[personID];
		// Check in is offered only when attendance data exists and the person is not already
		// checked in today.
		return [
			attendance is not null && attendance[Time.Today]?.IsCheckedIn != true ? DOM.Button(BC.Tr.CheckIn, ButtonType.Positive, () => new CommandAction(new ChangeAttendanceStatus(attendance.PersonAttendanceID, AttendanceChange.CheckedIn))) : null,
			DOM.Button(BC.Tr.GoToCheckout, ButtonType.Secondary, () =>
				ACL.UI.Manager.BaseSession<Session>.Instance.BackendController.GoToCheckout(personID), enabled: true)
		];
	}

	/// <summary>
	/// Clicking sets the filter and rebuilds the list; the active filter gets the selected style.
	/// </summary>
	private VNode RenderFilterButton(InternationalString label, AccountFilter type, ACL.UI.React.Style style = null) =>
	Div(OrderStyles.IconButton & WFit & style & (this.AccountFilter == type ? Selected : null),
		() => { this.AccountFilter = type; UpdateFilter(); },
		Text(label));
}
