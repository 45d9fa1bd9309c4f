/*
 * Edits a person's manual last jump date. Render shows the later of the stored manual date and the
 * date derived from load sheets, and Apply turns a changed pick into a SetPersonLastJumpDate
 * command.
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

namespace MainApp.Manifest.Controller.Backend.PersonView;

internal class ManualLastJumpDateForm : Form
{
    private readonly PersonEntry Person;
    public ManualLastJumpDateForm(PersonEntry personEntry) : base(doNotCheck: false)
    {
        Person = personEntry;
        _LastJumpDate = personEntry.ManualLastJumpDate;
        LastJumpChanged = new(() => LastJumpDateChanged);
    }

    private bool LastJumpDateChanged;
    private DateOnly _LastJumpDate;
    private DateOnly LastJumpDate
    {
        get => _LastJumpDate;
        set
        {
            // Picking the date already held leaves the changed flag unset, so Apply still returns
            // null.
            if (_LastJumpDate == value) return;
            _LastJumpDate = value;
            LastJumpDateChanged = true;
        }
    }

    public VNode Render()
    {
        // t: Last jump date
        var shownDate = LastJumpDate;
        var jumpDate = Person.GetLastJumpDate(Projection<BC.Manifest.LoadSheet.LoadSheetProjection>.Instance);
        // If the load sheets record a later jump than the manual date, that later date is
        // displayed, but LastJumpDate keeps the manual value until the user picks one.
        if (jumpDate > shownDate) shownDate = jumpDate;
        return DateInput(
            Tr.LastJumpDate,
            shownDate,
            d => LastJumpDate = d
        );
    }

    public ICommand? Apply(AggregateID<Person> personID)
    {
        if (!HasChanged) return null;
        return new SetPersonLastJumpDate(personID, LastJumpDate!);
    }


    private readonly FormStateChecker LastJumpChanged;

}
