using ACL.Sys;

namespace MainApp.Webshop.Controller.Backend.Planning;

/// <summary>The edit form of a planned day that a <see cref="PlanningController{T}"/> opens for a calendar day.</summary>
public interface IDayForm
{
	LocalDateTime OriginalStart { get; }
}

/// <summary>What was copied in the planning calendar (a day or a week), to be pasted elsewhere.</summary>
public interface ICopySource
{
}
