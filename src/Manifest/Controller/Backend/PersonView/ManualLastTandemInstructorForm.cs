/*
 * Edits a person's manual last tandem-instructor date in the same way. Render offers the later of
 * the stored date and the load-sheet date, and Apply returns a SetPersonLastTandemInstructorDate
 * command only after the date has changed. The input is hidden when tandem-only jump currency is
 * configured as zero, or when the person holds no tandem instructor permit.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.UI.React;
using static BC.Manifest.Person.PersonProjection;
using BC.Person;
using BC.Person.Command;
using BC;
using BC.Manifest;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.Person;
using BC.Permit;


namespace MainApp.Manifest.Controller.Backend.PersonView;

internal class ManualLastTandemInstructorForm : Form
{
    private readonly PersonEntry Person;
    public ManualLastTandemInstructorForm(PersonEntry personEntry) : base(doNotCheck: false)
    {
        Person = personEntry;
        _LastDate = Person.ManualLastTandemInstructorDate;
        LastJumpChanged = new(() => LastDateChanged);
    }

    private bool LastDateChanged;
    private DateOnly _LastDate;
    private DateOnly LastDate
    {
        get => _LastDate;
        set
        {
            if (_LastDate == value) return;
            _LastDate = value;            
            LastDateChanged = true;
        }
    }

    /// <summary>
    /// Returns null, so nothing is rendered, in two cases checked before any date is read. Because
    /// validOnly is false, a tandem instructor permit that is not currently valid still shows the
    /// field. A person with no permit entry counts as having no permit.
    /// </summary>
    public VNode Render()
    {
        //if no permission, return null
        if (Projection<ConfigProjection>.Instance.LicensesAndPermitsConfig.GetJumpPermissionCurrency(JumpCurrencyType.TandemJumpsOnly) == 0) return null;
        //no tandem instructor permit, return null
        if ((Projection<PermitProjection>.Instance[Person.PersonID]?.HasPermit(PermitType.TandemInstructor, validOnly:false)??false) == false) return null;

        // t: Last Tandem Instructor Date
        var shownDate = LastDate;
        var jumpDate = Person.GetLastTandemInstructorDate(Projection<LoadSheetProjection>.Instance);
        if (jumpDate > shownDate) shownDate = jumpDate;
        return DateInput(
            Tr.LastTandemInstructorDate,
            shownDate,
            d => LastDate = d
        );
    }

    public ICommand? Apply(AggregateID<Person> personID)
    {
        if (!HasChanged) return null;
        return new SetPersonLastTandemInstructorDate(personID, LastDate!);
    }

    private readonly FormStateChecker LastJumpChanged;
}
