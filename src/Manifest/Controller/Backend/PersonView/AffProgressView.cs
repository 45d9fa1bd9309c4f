/*
 * Builds a person's AFF progress page: ground school records, an AFF-only jump log, and three
 * license lists. The constructor sets up the jump search once, and the field keeps that instance
 * so its filter settings persist. Render reads the license projection afresh on each call and
 * hands each list to RenderLicense or RenderGroundSchoolLicense, one row per entry.
 */
using BC.License;
using BC.Manifest.LoadSheet;
using BC.Person;
using BC.Team;
using MainApp.Manifest;
using BC.Manifest.Person;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;

namespace MainApp.Manifest.Controller.Backend.PersonView;

class AffProgressView
{
    private readonly AggregateID<Person> PersonID;

    /// <summary>
    /// One search controller per view; Render reuses it, so the filters set in the constructor stay
    /// in force.
    /// </summary>
    private readonly JumpSearchController JumpView;

    public AffProgressView(AggregateID<Person> personID)
    {
        PersonID = personID;

        // The search is tied to this person, with the team argument left at its default.
        JumpView = new JumpSearchController(PersonID, default(AggregateID<Team>));
        // The date filter is cleared and the filter switched to jumper-type mode with AFF
        // selected, so the log lists this person's AFF jumps across all dates.
        JumpView.DateFilter.SetNoFilter();
        JumpView.JumpFilter.Value = JumpSearchController.JumpFilterMode.JumperType;
        JumpView.CurrentJumperTypeFilter.Value = JumperType.AFF;
    }

    public VNode Render()
    {
        // licenses is null when the projection has no entry for the person; the ?. calls then
        // leave every list null instead of throwing.
        var licenses = Projection<LicenseProjection>.Instance[PersonID];
        var groundSchoolLicenses = licenses?.GetLicenses(LicenseType.GroundSchool, true);
        var jumpLicenses = licenses?.GetLicenses(LicenseType.Jump, true);
        var tandemLicenses = licenses?.GetLicenses(LicenseType.Tandem, true);
        var packingLicenses = licenses?.GetLicenses(LicenseType.Packing, true);

        return DOM.Col(
            Styles.GapY4,
            DOM.Col(
                Styles.GapY1,
                DOM.H3("Ground School"),
                DOM.Fragment(groundSchoolLicenses?.Select(RenderGroundSchoolLicense))
            ),
            DOM.Col(
                Styles.GapY1,
                DOM.H3("Jump Log"),
                JumpView.Render()
            ),
            DOM.Col(
                Styles.GapY1,
                DOM.H3("USPA Membership"),
                DOM.Fragment(jumpLicenses?.Select(RenderLicense))
            ),
            DOM.Col(
                Styles.GapY1,
                DOM.H3("USPA License"),
                DOM.Fragment(tandemLicenses?.Select(RenderLicense))
            ),
            DOM.Col(
                Styles.GapY1,
                DOM.H3("Packing Class"),
                DOM.Fragment(packingLicenses?.Select(RenderLicense))
            )
        );
    }

    private VNode RenderLicense(LicenseProjection.LicenseEntry licenseEntry) =>
        DOM.Row(
            Styles.GapX4,
            DOM.Text(licenseEntry.LicenseInfo.IssuanceDate.ToShortDateString()),
            DOM.Text(licenseEntry.LicenseInfo.LicenseNumber)
        );

    private VNode RenderGroundSchoolLicense(LicenseProjection.LicenseEntry licenseEntry)
    {
        var licenseInfo = licenseEntry.LicenseInfo;
        // The as cast yields null for any other kind of additional info; location and instructor
        // text then come out null.
        var additionalInfo = licenseInfo.AdditionalInfo as GroundSchoolLicenseInfo;
        // Without an instructor the lookup uses the default person ID, and instructor?. covers a
        // missing projection entry.
        var instructor = Projection<PersonProjection>.Instance[additionalInfo?.Instructor ?? default];

        return DOM.Row(
            Styles.GapX4,
            DOM.Text(licenseInfo.IssuanceDate.ToShortDateString()),
            DOM.Text(additionalInfo?.Location.T()),
            DOM.Text(instructor?.NickLastName)
        );
    }
}
