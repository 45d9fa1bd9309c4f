/*
 * Builds the sidebar menu for the logged-in person's own views and renders each view through a
 * sub-controller. Each menu entry hands a render callback to the sidebar. The callback looks up
 * the current person and reuses its cached sub-controller only while that controller is still
 * bound to the same person; otherwise it builds a new one. The jump request and work rotation
 * controllers are created once per instance and are not tied to a person.
 */
#nullable enable
using BC.Manifest.Ticket;
using PhoneNumbers;
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using ACL.MUI;
using ACL.MUI.Components.MenuClasses;
using ACL.MUI.Components.SidebarModule;
using ACL.MUI.Controller;
using BC;
using static ACL.Sys.Local;
using BC.Manifest;
using BC.Manifest.Person;
using MainApp.Manifest.Controller.Backend;
using MainApp.Manifest.Controller.Backend.PersonView;
using MainApp.Manifest.Controller.Frontend;
using MainApp.Manifest.Export;
using BC.Person;
using static ACL.Sys.SearchQuery;
using BC.Permit;
using static ACL.MUI.DOM;
using UserProjection = ACL.ContextComponents.UserManagement.BC.User.UserProjection;
using User = ACL.ContextComponents.UserManagement.BC.User.User;
using JetBrains.Annotations;

namespace MainApp.Manifest.Controller
{
    class FrontendController : BaseSidebarController
    {
	private readonly UserAndLogoutEntry userAndLogoutEntry;
	
	public FrontendController(UserAndLogoutEntry userAndLogoutTile)
	{
		userAndLogoutEntry = userAndLogoutTile;
		this.JumpRequestController = new JumpRequestController();
		this.WorkRotationOverviewController = new WorkRotationOverviewController();
	}

	/// <summary>
	/// Created lazily by the render methods below and replaced whenever the logged-in person no
	/// longer matches.
	/// </summary>
	private TicketController? TicketController;
	private JumpSearchController? JumpController;
	private WorkCompensationView? WorkController;
	private AccountBalanceController? AccountBalanceController;
	private TransferController? TransferController;

	private readonly JumpRequestController JumpRequestController;
	private readonly WorkRotationOverviewController WorkRotationOverviewController;

	/// <summary>
	/// Returns a new controller that shares only the user entry, so every cached sub-controller
	/// starts out empty again.
	/// </summary>
	public FrontendController Reset() => new FrontendController(userAndLogoutEntry);

	protected override SidebarModule CreateSidebar()
		{
			return new SidebarModule(
				this.CreateMenu().ToArray(),
				() => this.Content,
				newContent => this.SetContent(newContent));
		}

		private IEnumerable<IMenuElement> CreateMenu()
		{
			yield return new TitleEntry("Menu".T());
			yield return userAndLogoutEntry;
			yield return new MenuEntry(BC.Tr.Tickets, "", this.RenderTickets);
			yield return new MenuEntry(BC.Tr.JumpLog, "", this.SetRenderJumps);
			
			// The permit is checked once, while the menu is built, so the Work entry exists only
			// if the person held a work permit at that moment. The work rotation entry below is
			// given the same check as a callback instead.
			if (Projection<PermitProjection>.Instance[LoggedInPersonID]?.HasWorkPermit ?? false)
			{
				yield return new MenuEntry(BC.Tr.Work, "", this.RenderWork);
			}
			
			yield return new MenuEntry(BC.Tr.AccountBalance, "", this.SetRenderAccountBalance);
			yield return new MenuEntry(BC.Tr.Transfers, "", this.RenderTransfers);
			yield return new MenuEntry(BC.Tr.JumpRequests, "", this.RenderRequests);
			yield return new MenuEntry(BC.Tr.WorkRotation, "", this.WorkRotationOverviewController.Render,
				() => Projection<PermitProjection>.Instance[this.LoggedInPersonID]?.HasWorkPermit ?? false);
		}

		/// <summary>
		/// Falls back to the default ID when no user is logged in. LoggedInPersonID does the same
		/// when no person entry matches the user.
		/// </summary>
		AggregateID<User> LoggedInUser => UserProjection.CurrentUser?.UserID ?? default;
		PersonProjection.PersonEntry LoggedInPerson => Projection<PersonProjection>.Instance[this.LoggedInUser];

		AggregateID<Person> LoggedInPersonID => this.LoggedInPerson?.PersonID ?? default;

		VNode RenderTickets()
		{
			var person = this.LoggedInPersonID;
			// Only entries that carry a person ID are compared. If none of them belong to another
			// person, or there are none, the existing controller is kept.
			if (this.TicketController == null ||
			    this.TicketController.ServiceUserEntries.OfType<TicketProjection.IPersonServiceUserEntry>()
				    .Any(p => p.PersonID != person))
				this.TicketController = new TicketController(person);

			return this.TicketController.Render();
		}

		VNode SetRenderJumps()
		{
			var person = LoggedInPersonID;
			if (this.JumpController == null || this.JumpController.SinglePersonModeID != person)
				this.JumpController = new JumpSearchController(person);

			return Div(this.JumpController.RenderHeader(), this.JumpController.Render());
		}

		VNode RenderWork()
		{
			var person = LoggedInPersonID;
			if (this.WorkController == null || this.WorkController.PersonID != person)
				this.WorkController = new WorkCompensationView(person);

			return this.WorkController.Render();
		}


		VNode SetRenderAccountBalance()
		{
			var person = this.LoggedInPersonID;
		  
			// Also rebuilds when the owner is not a person account. A new controller starts with a
			// yearly date filter and the root cash register selection.
			if (this.AccountBalanceController == null ||
			    this.AccountBalanceController.AccountOwner is not PersonAccountOwner accountOwner ||
			    accountOwner.PersonID != person)
				this.AccountBalanceController = new AccountBalanceController(new PersonAccountOwner(person),
					new DateFilter(DateFilter.RangeMode.Year), RootController.CashRegisterSelection);


			return Div(this.AccountBalanceController.RenderFrontHeader(), this.AccountBalanceController.RenderBody());
		}

		VNode RenderTransfers()
		{
			var person = LoggedInPersonID;
			if (this.TransferController == null || this.TransferController.PersonID != person)
				this.TransferController = new TransferController(person);

			return this.TransferController.Render();
		}

		/// <summary>
		/// Not cached per person: the shared controller is handed the current user on every render.
		/// </summary>
		VNode RenderRequests() => this.JumpRequestController.Render(this.LoggedInUser);
    }
}
