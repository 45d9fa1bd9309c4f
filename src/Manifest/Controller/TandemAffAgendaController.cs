/*
 * Shows a live agenda of today's checked-in AFF students and unmanifested tandem half-sheet
 * entries, merged into one list sorted by date, then time. Render wraps both kinds in a common
 * record, gives a group letter to tandem entries whose group has more than one entry, and passes
 * each wrapper to RenderWrapper. RenderWrapper picks RenderAff or RenderTandem from the wrapped
 * object's type. The view asks for a refresh every five seconds.
 */
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.Config;
using BC.Manifest.HalfSheet;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.PersonAttendance;
using static BC.PersonAttendance.PersonAttendanceProjection;
using System;
using System.Linq;
using GarreMex.Waiver.Api;
using static ACL.MUI.BasicStyles;

namespace MainApp.Manifest.Controller
{
    internal class TandemAffAgendaController
    {
        public VNode Render()
        {
            var day = Time.Today;

            var affs = Projection<PersonAttendanceProjection>.Instance.GetCheckedInAFFs(day)
                .Select(a => new Wrapper(day, a.CheckedInAt, null, a));

            // These two locals are shared with GetGroupLetter; starting at -1 makes the first
            // group number 0, which gives "A".
            var lastGroup = default(AggregateID<HalfsheetInfo>);
            var groupNumber = -1;
            // A group with one entry gets no letter and uses no number, so the letters follow the
            // order in which multi-entry groups are enumerated, not the sorted order.
            var tandems = Projection<HalfSheetProjection>.Instance.UnmanifestedGroups.SelectMany(g => g.UnmanifestedEntries.Select(t => new Wrapper(t.CheckedInAt.Date, t.CheckedInAt.Time, g.UnmanifestedEntries.Count() > 1 ? GetGroupLetter(g.GroupID) : null, t)));

            var items = affs.Concat(tandems)
                .OrderBy(w => w.Date)
                .ThenBy(w => w.Time)
                .Select(RenderWrapper);

            UIContext.RefreshIn(TimeSpan.FromSeconds(5));

            return DOM.Div(items);

            string GetGroupLetter(AggregateID<HalfsheetInfo> id)
            {
                // Every entry of a group calls this, but the counter only moves when the group id
                // changes, so entries of one group share a letter.
                if (lastGroup != id)
                    groupNumber++;
                lastGroup = id;

                var a = groupNumber / 26;
                // For example, 0 gives "A", 25 gives "Z", 26 gives "AA" and 27 gives "AB"; the
                // null prefix becomes an empty string.
                return (a != 0 ? (char?)('A' + (a - 1)) : null) + "" + (char)('A' + groupNumber % 26);
            }
        }
        private record struct Wrapper(DateOnly Date, TimeOnly Time, string GroupLetter, object AffOrTandem);

        VNode RenderWrapper(Wrapper w)
        {
            var style = GoldenRodAlternating;
            var date = DOM.Text(w.Date.ToShortDateString(), style: W6C);
            var time = DOM.Text(w.Time.ToShortTimeString(), style: W5C);
            var num = DOM.Text(w.GroupLetter, style: W4C);

            VNode tandemOrAff = w.AffOrTandem switch
            {
                PersonAttendanceDay aff => RenderAff(aff),
                HalfSheetEntry tandem => RenderTandem(tandem),
                _ => null
            };
            return DOM.Row(style, date, time, num, tandemOrAff);
        }

        VNode RenderAff(PersonAttendanceDay attendanceDay)
        {
            var affJumps = Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.AffDefinitions;
            // Missing check-in info counts as index 0, and a larger index is held at the last
            // definition.
            var idx = Math.Clamp(attendanceDay.AffStudentCheckInInfo?.NextAffJumpIndex ?? 0, 0, affJumps.Length - 1);
            // A "+" marks a student who wants more than one jump.
            var affString = affJumps[idx].Abbreviation + (attendanceDay.AffStudentCheckInInfo?.WantsMultipleJumps == true ? "+" : null);

            return DOM.Row(
                DOM.Text(GetPersonName(attendanceDay.Entry.PersonID), style: W15C),
                DOM.Text(affString, W5C),
                DOM.Text(GetPersonName(attendanceDay.AffStudentCheckInInfo?.RequestedInstructor ?? default), style: W15C));
        }
        VNode RenderTandem(HalfSheetEntry entry)
        {
            // An entry whose half sheet has no waiver id renders no cell.
            if (entry.HalfSheet is not IWaiverHalfSheetInfo waiverHSI)
                return null;

            var waiver = Projection<SchoolTandemProjection>.Instance[waiverHSI.WaiverID]?.WaiverEntry;

            return entry.HalfSheet switch
            {
                HalfsheetInfo h => DOM.Row(
                    DOM.Text(waiver?.FirstName + " " + waiver?.LastName, style: W15C),
                    DOM.Text(TranslationExtensions.JumperTypeTranslation.I(h.TandemLevel), style: W2C),
                    DOM.Text($"{(h.PackageInfo.HandCamera.HasAny() ? "H" : null)} {(h.PackageInfo.OutsideCamera.HasAny() ? "E" : null)}", style: W3C),
                    DOM.Text(GetPersonName(h.RequestedInstructor), style: W15C),
                    DOM.Text(GetPersonName(h.RequestedVideographer), style: W15C)),
                SportJumpingCompanionHalfsheetInfo c => null,
                _ => throw ThrowHelper.UnknownHalfSheetInfoType(entry.HalfSheet)
            };
        }
        static string GetPersonName(AggregateID<BC.Person.Person> personID)
            => Projection<PersonProjection>.Instance[personID]?.NickLastNameOrganization;
    }
}
