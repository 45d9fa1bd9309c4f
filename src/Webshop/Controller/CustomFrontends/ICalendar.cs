/*
 * Builds an iCalendar invite text for one appointment of an order item. The title, description,
 * location and duration come from the configuration projection, and the location projection adds a
 * location name. ToString writes a calendar with one fixed-offset timezone block and one event.
 * GetBytes encodes that text as UTF-8 and pairs it with a file name.
 */
using System;
using System.Linq;
using System.Text;
using ACL.ES;
using ACL.Sys;
using ACL.UI;
using BC.Billing.Order;
using BC.Location;
using BC.Webshop;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.CustomFrontends
{
    internal record ICalendar(
        LocalDateTime Appointment,
        AggregateID<OrderItem> OrderItemID)
    {
        public override string ToString()
        {
            var cfg = Projection<ConfigProjection>.Instance.ICalConfigInfo;
            string location = (string)cfg.Location;
            var locationList = Projection<LocationProjection>.Instance.Where(w => !w.IsDisabled);
            // The order item's most recent location title is appended only when more than one
            // enabled location exists. With one or none, the configured location text stands
            // alone.
            if(locationList.Count() > 1)
            {
                var locationID = Projection<LocationProjection>.Instance.GetMostRecentLocation(OrderItemID);
                var locationEntry = Projection<LocationProjection>.Instance[locationID];
                string title = locationEntry?.Info.Title;
                location += " " + title;
            }

            var tzi = ACL.UI.Manager.Application.ArgumentOrSetting(nameof(Arguments.timeZone));
            var offset = Appointment.ToOffset().Offset;
            var now = DateTime.Now;
            StringBuilder sb = new();
            sb.AppendLine("BEGIN:VCALENDAR");
            sb.AppendLine("VERSION:2.0");
            sb.AppendLine($"PRODID:{location}");
            sb.AppendLine("CALSCALE:GREGORIAN");
            sb.AppendLine("METHOD:PUBLISH");
            sb.AppendLine("BEGIN:VTIMEZONE");
            sb.AppendLine($"TZID:{tzi}");
            sb.AppendLine("BEGIN:STANDARD");
            // Both offsets are the appointment's own offset, so the timezone declares one fixed
            // offset with no daylight rule. For example, an offset of -05:30 gives the sign "-"
            // and Duration() gives 05:30, so the line reads "-0530".
            sb.AppendLine($"TZOFFSETTO:{(offset < TimeSpan.Zero ? "-" : "+")}{offset.Duration():hhmm}");
            sb.AppendLine($"TZOFFSETFROM:{(offset < TimeSpan.Zero ? "-" : "+")}{offset.Duration():hhmm}");
            sb.AppendLine("END:STANDARD");
            sb.AppendLine("END:VTIMEZONE");
            sb.AppendLine("BEGIN:VEVENT");
            sb.AppendLine("DTSTART;TZID=" + tzi + ":" + Appointment.ToString("yyyyMMddTHHmm00"));
            // The end time is the start plus the configured appointment duration, written with the
            // same TZID as the start.
            sb.AppendLine("DTEND;TZID=" + tzi + ":" + Appointment.Add(cfg.AppointmentDuration).ToString("yyyyMMddTHHmm00"));
            sb.AppendLine("SUMMARY:" + (string)cfg.Title);
            sb.AppendLine("LOCATION:" + location);
            sb.AppendLine("DESCRIPTION:" + (string)cfg.Description);
            sb.AppendLine("PRIORITY:3");
            // The UID joins a fresh GUID with the creation time, so every call produces a
            // different UID, even for the same appointment.
            sb.AppendLine("UID:" + Guid.NewGuid().ToString() + now.ToString("yyyyMMddTHHmm00"));
            sb.AppendLine("DTSTAMP:" + now.ToString("yyyyMMddTHHmm00"));
            sb.AppendLine("END:VEVENT");
            sb.AppendLine("END:VCALENDAR");
            return sb.ToString();
        }

        public (byte[] file, string filename) GetBytes()
        {
            // An unset appointment yields no file, so callers must handle both tuple values being
            // null.
            if(Appointment == default(LocalDateTime))
            {
                return (null, null);
            }

            string s = ToString();
            var encoded = Encoding.UTF8.GetBytes(s);
            // nameof gives the file name "invite", without an extension.
            return (encoded, nameof(Arguments.invite));
        }
    }
}
