using ACL.Sys;
using BC.Config;
using BC.Message.Template;

namespace BC.Webshop.Config
{
	/// <summary>The calendar invite (.ics) that the chosen e-mails carry: its title, place, description and length.</summary>
	public record ICalConfigInfo(bool SendICalInvite, LocalizableString Title, LocalizableString Location, LocalizableString Description,
		TimeSpan AppointmentDuration, MessageKind[] EMails) : IConfigInfo
	{
		public static ICalConfigInfo Default { get; } = new(false, LocalizableString.T("Your skydive", "Ihr Fallschirmsprung"),
			LocalizableString.T("Drop zone", "Flugplatz"), LocalizableString.T("Your appointment", "Ihr Termin"), TimeSpan.FromHours(3), []);
	}
}
