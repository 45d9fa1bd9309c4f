/*
 * Turns a tandem waiver entry into a fixed sequence of strings, one per field.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BC;
using BC.Manifest.Config;
using BC.Manifest.Person;
using BC.Manifest.SchoolTandem;
using BC.Permit;
using BC.Person;
using GarreMex.Waiver.Api;
using ACL;
using ACL.ES;
using ACL.MUI;
using ACL.UI.React;

namespace MainApp.Manifest.Controller.Backend.HalfSheetView;

internal abstract class HalfSheetController
{
    /// <summary>
    /// Lazily yields five strings in this order: first name, last name, e-mail, date of birth and
    /// reservation date, with both dates in the current culture's short date pattern.
    /// </summary>
    public static IEnumerable<string> GetWaiverStrings(WaiverEntry<AggregateID<SchoolTandem>> entry)
    {
        yield return entry.FirstName;
        yield return entry.LastName;
        yield return entry.EMail;
        yield return entry.DateOfBirth.ToShortDateString();
        yield return entry.ReservationDate.ToShortDateString();
    }
}
