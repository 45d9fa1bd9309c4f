/*
 * Base window for creating or editing one jump in a load sheet slot. It holds the load sheet,
 * jump, slot and an optional previous jump to group with, and a subclass supplies the form through
 * Form. When the user applies, the form builds a command: ScheduleJump with a new ID when no jump
 * exists yet, otherwise ChangeJump. The form then wraps that command in batches with attendance,
 * grouping and any extra commands. The returned CommandAction either records the error message for
 * display or closes the window, and can open a follow-up edit window for the resulting jump.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.Units;
using ACL.UI;
using ACL.UI.React;
using BC;
using BC.Manifest.Config;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Person;
using BC.PersonAttendance;
using BC.PersonAttendance.Command;
using static BC.PhotoVideoInfo;
using LoadSheet = BC.Manifest.LoadSheet.LoadSheet;
using JumperType = BC.Manifest.LoadSheet.JumperType;
using static ACL.MUI.BasicStyles;
using static ACL.MUI.DOM;
using static BC.Tr;
using static MainApp.Manifest.Controller.Backend.ManifestView.ManifestController;
using static MainApp.Manifest.Controller.Backend.ManifestView.ManifestStyles;

namespace MainApp.Manifest.Controller.Backend.ManifestView;

abstract class JumpEditWindow : EditWindowWithPersons
{
    private static ManifestConfigInfo Config => Projection<ConfigProjection>.Instance.ManifestConfig;

    public AggregateID<LoadSheet> LoadSheetID { get; }
    public AggregateID<IJump> JumpID { get; }
    public int Slot { get; }

    protected readonly AggregateID<IJump> PreviousJumpIDFromGroup;

    /// <summary>
    /// A slot without a jumper yields a default JumpID, so the form later schedules a new jump;
    /// this path never groups with a previous jump.
    /// </summary>
    public JumpEditWindow(DateOnly date, JumperWrapper jumperWrapper) 
        : this(date, jumperWrapper.LoadSheet.LoadSheetID, jumperWrapper.Jumper?.Jump.JumpID ?? default,
            default, jumperWrapper.Slot)
    {
    }

    protected JumpEditWindow(DateOnly date, AggregateID<LoadSheet> loadSheetID, AggregateID<IJump> jumpID,
        AggregateID<IJump> previousJumpIDFromGroup, int slot) 
        : base(date)
    {
        LoadSheetID = loadSheetID;
        JumpID = jumpID;
        PreviousJumpIDFromGroup = previousJumpIDFromGroup;
        Slot = slot;

        SkydiverChecker = new SkydiverPermitCurrencyChecker(this);
    }

    /// <summary>
    /// A load sheet missing from the projection gives an empty list instead of null.
    /// </summary>
    protected override IEnumerable<AggregateID<Person>> GetSurroundingPersons() => Projection<LoadSheetProjection>.Instance[LoadSheetID]?.GetSurroundingPersons().EmptyIfNull() ?? Array.Empty<AggregateID<Person>>();
    protected override IEnumerable<AggregateID<Person>> GetPersonsInSameLoad() => Projection<LoadSheetProjection>.Instance[LoadSheetID]?.GetJumpers(JumpID).EmptyIfNull() ?? Array.Empty<AggregateID<Person>>();

    protected VNode RenderAltitudeSelection(AltitudeEditField altitudeField)
    {
        var altitudes = Config.PredefinedAltitudes ?? Array.Empty<Altitude>();
        var unit = altitudeField.DisplayUnit.Value;

        // A value of zero or less means no altitude is chosen yet, so the predefined choices and a
        // custom field are shown. Otherwise only the chosen altitude is shown, in the default
        // unit, and clicking the row sets it back to 0, which brings the choices back.
        if (altitudeField.Value.Value <= 0M)
            return Row(ManifestStyles.JumpTypeSelection,
                altitudes.Any()
                    ? Fragment(altitudes.Select(RenderAltitude))
                    : Fragment(Text("no altitudes to select from").WithTooltip("please set predefined altitudes in config")),
                altitudeField.Render("custom altitude", W5C));
        else
        {
            return Row(AlignItemsBaseline,
                () => altitudeField.Value = new(0M, Config.DefaultAltitudeUnit),
                ManifestController.RenderJumperIcon(JumperType.Altitude, Icon("fas fa-parachute-box")),
                Text($"{altitudeField.Value.ConvertUnit(Config.DefaultAltitudeUnit)} {UnitTranslations.I(Config.DefaultAltitudeUnit)}", ManifestStyles.JumpTypeSelectionText));
        }

        // Predefined altitudes are shown in the field's current display unit, while the chosen
        // altitude is shown in the configured default unit.
        VNode RenderAltitude(Altitude a) => Text($"{a.ToString(unit)} {UnitTranslations.I(unit)}", AltitudeSelectionText,
            () => altitudeField.Value = a);
    }

    protected VNode RenderButtons()
    {
        // The another-jump button appears only when the subclass returns a window for a default
        // ID, and both apply buttons are disabled while the form reports errors.
        return Row(AlignItemsBaseline, Button(T.Apply, ButtonType.Apply, () => Apply(), !Form.HasErrors),
            Button(T.Cancel, ButtonType.Reset, Cancel),
            GetAnotherEditWindow() == null ? null : Button(AnotherJump, ButtonType.Apply, () => Apply(true), !Form.HasErrors),
            Div(Fragment(Form.Errors.Select(e => Text(e, DangerText))), Text(CommandError, DangerText)));
    }

    private string CommandError;

    public CommandAction Apply(bool anotherJumpRightAfter = false)
    {
        // The error from the last attempt is cleared so that only the result of this attempt is
        // shown.
        CommandError = null;
        // The jump ID set by the form is passed to GetAnotherEditWindow, so the follow-up window
        // can refer to the jump just saved.
        return new(Form.Apply(this, out var jumpID), e => CommandError = e.Message, () => CloseWindow(anotherJumpRightAfter ? GetAnotherEditWindow(jumpID) : null));
    }

    protected void Cancel() => CloseWindow();

    protected virtual EditWindow GetAnotherEditWindow(AggregateID<IJump> currentJumpID = default) => null;

    public interface IJumpForm
    {
        public bool HasChanged { get; }
        public bool HasErrors { get; }
        public IEnumerable<string> Errors { get; }
        ICommand Apply(JumpEditWindow window, out AggregateID<IJump> jumpID);
    }

    protected readonly EditWindowWithPersons.IPermitChecker SkydiverChecker;

    public abstract IJumpForm Form { get; }

    public abstract class JumpForm<T> : Form<T>, IJumpForm
    {
        protected JumpForm(T entry) : base(entry, false, false)
        {
        }

        public ICommand Apply(JumpEditWindow window, out AggregateID<IJump> jumpID)
        {
            // A default JumpID marks a new jump: a fresh ID is created and written to the out
            // parameter inside the GetInfo call. An existing jump keeps window.JumpID.
            ICommand command = window.JumpID == default
                ? new ScheduleJump(window.LoadSheetID, window.Slot, GetInfo(jumpID = AggregateID<IJump>.Create()), Config.GetLoadSheetSettings())
                : new ChangeJump(window.LoadSheetID, GetInfo(jumpID = window.JumpID));
            if (Projection<ConfigProjection>.Instance.ManifestConfig.AutoAttendance)
                command = new BatchCommand(command, new BatchCommand(true, GetAttendanceCommands().WhereNotNull().ToArray()));

            // When a previous jump is set, the new or changed jump is grouped with it in the same
            // load sheet.
            if (window.PreviousJumpIDFromGroup != default) command = new BatchCommand(command, new GroupJumps(window.LoadSheetID, [window.PreviousJumpIDFromGroup, jumpID], true));
            if (GetAdditionalCommand() is { } addCmd) command = new BatchCommand(command, addCmd);

            return command;
        }
        protected virtual ICommand GetAdditionalCommand() => null;

        protected abstract IEnumerable<ICommand> GetAttendanceCommands();

        protected static ICommand GetClockInCommand(AggregateID<BC.Person.Person> personID) => GetAttendanceCommand(personID, AttendanceChange.ClockIn);
        protected static ICommand GetCheckInCommand(AggregateID<BC.Person.Person> personID) => GetAttendanceCommand(personID, AttendanceChange.CheckIn);

        private static ICommand GetAttendanceCommand(AggregateID<BC.Person.Person> personID, AttendanceChange type)
        {
            // Returns null for a default person or a person with no attendance record, so no
            // attendance change is sent for them.
            if (personID == default) return null;
            var attendanceID = Projection<PersonAttendanceProjection>.Instance[personID]?.PersonAttendanceID ?? default;
            if (attendanceID == default) return null;
            return new ChangeAttendanceStatus(attendanceID, type);
        }

        public abstract IJump GetInfo(AggregateID<IJump> jumpID);
    }
}
