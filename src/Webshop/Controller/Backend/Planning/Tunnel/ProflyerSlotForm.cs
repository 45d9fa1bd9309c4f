namespace MainApp.Webshop.Controller.Backend.Planning.Tunnel;

using BC.Location;
using BC.Webshop;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;

#nullable enable

/// <summary>
/// Form for creating and editing ProflyerSlot instances, which represent schedulable time periods 
/// for proflyer time slots based on the provided ProflyerSlot entity.
/// </summary>
/// <remarks>This form initializes editable fields for start and end times, as well as optional maximum proflyer
/// time and its constraint. The form enforces that the end time cannot precede the start time, and allows users to
/// optionally restrict the maximum proflyer time.</remarks>
public class ProflyerSlotForm : Form<ProflyerSlot>
{
    private readonly TimeEditField Start;

    private readonly TimeEditField End;

    private readonly TimeEditField MaxProflyerTime;

    private readonly BoolEditField ConstrainMaxTime;

    /// <summary>
    /// A blank slot starts at 00:00 with zero duration and no maximum time.
    /// </summary>
    public ProflyerSlotForm() : this(new ProflyerSlot(default(System.TimeOnly), default(System.TimeSpan), default(System.TimeSpan?), null, false, false))
    {
    }

    public ProflyerSlotForm(ProflyerSlot slot) : base(slot, false, false, null)
    {
        Start = new TimeEditField(() => this.Entry.StartTime);
        // The end must be strictly after the start, so a zero-length slot is flagged.
        End = new TimeEditField(() => this.Entry.GetEndTime(), (System.TimeOnly end) => (end > Start.Value) ? ErroneousState.False : ErroneousState.True);
        // With no maximum set, the field shows 00:00.
        MaxProflyerTime = new TimeEditField(delegate ()
        {
            System.TimeSpan? maxProFlyerTime = this.Entry.MaxProFlyerTime;
            return System.TimeOnly.FromTimeSpan(maxProFlyerTime.GetValueOrDefault());
        });
        ConstrainMaxTime = new BoolEditField(() => this.Entry.MaxProFlyerTime.HasValue, null);
    }

    /// <summary>
    /// Duration is rebuilt as end minus start, so 10:00 to 11:30 gives 1:30. Unchecking the
    /// constraint clears the maximum. All other slot values are kept from Entry.
    /// </summary>
    public ProflyerSlot GetSlot() => Entry with { StartTime = Start.Value, Duration = End.Value - Start.Value, MaxProFlyerTime = ConstrainMaxTime.Value ? MaxProflyerTime.Value.ToTimeSpan() : null };

    public VNode Render() => DOM.Row(new VNode[]
    {
            Start.Render(Translation.ProFlyerStart, TunnelStyles.TimeInput, null, null, false),
            End.Render(Translation.ProFlyerEnd, TunnelStyles.TimeInput, null, null, false),
            ConstrainMaxTime.Render(Translation.SetMaxTime, null, null),
            ConstrainMaxTime.Value ? MaxProflyerTime.Render(Translation.MaxTime, TunnelStyles.TimeInput, null, null, false) : null
    });
}
