using ACL.Sys;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend.Planning;

/// <summary>The edit form of a planned day that a <see cref="PlanningController{T}"/> opens for a calendar day.</summary>
public interface IDayForm
{
	/// <summary>
	/// Its Date is the calendar day the form belongs to. The controller compares it with the
	/// clicked day to open or close the form.
	/// </summary>
	LocalDateTime OriginalStart { get; }

	/// <summary>The form beside the calendar; <paramref name="close"/> closes it, <paramref name="setCopySource"/> marks the day as copied (null: nothing).</summary>
	VNode? Render(Action close, BaseDayCopySouce? dayCopySource, Action<ICopySource?> setCopySource);
}

/// <summary>What was copied in the planning calendar (a day or a week), to be pasted elsewhere.</summary>
public interface ICopySource
{
}
