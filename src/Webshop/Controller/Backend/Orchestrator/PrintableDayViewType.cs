namespace MainApp.Webshop.Controller.Backend.Orchestrator;

/// <summary>What the printable day view lists: the day's tandem appointments or its course days.</summary>
public enum Type
{
	/// <summary>
	/// TypeSelection shows one button per member, in declaration order.
	/// </summary>
	Tandem,
	Course,
}
