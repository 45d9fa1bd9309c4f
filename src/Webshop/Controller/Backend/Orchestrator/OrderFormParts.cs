using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

/// <summary>What the booking screen shows beside an order (e-mails, payments, comments, history), opened by its icon.</summary>
public interface ISidebarContent
{
	/// <summary>
	/// The icon named here opens this content in the booking screen's sidebar, and Render builds
	/// what is then shown.
	/// </summary>
	string IconString { get; }
	VNode Render();
}

/// <summary>An order item form whose item is a ticket for a person (a new order with one registers the person).</summary>
public interface ITicketItemForm
{
	bool IsTicketItem { get; }
}

/// <summary>An order item form whose item books a course (planned with the course's days).</summary>
public interface ICourseItemForm
{
	bool IsCourseItem { get; }
}

/// <summary>What the booking screen shows: the order list, the search, or the choice of new dates for items.</summary>
public enum RenderState { Default, Search, Rescheduling }
