/*
 * Edits an on-peak slot as a start and end time and builds a new slot from the edited values.
 */
using ACL.MUI.Form;
using BC;
using BC.Webshop;
using static ACL.MUI.DOM;
using BC.Location;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend.Planning.Tunnel;

public class OnPeakSlotForm : Form<OnPeakSlot>
{
    readonly TimeEditField Start;
    readonly TimeEditField End;

    public OnPeakSlotForm(OnPeakSlot entry) : base(entry)
    {
        Start = new(() => entry.StartTime);
        // The end is shown as the slot's Duration read as a time of day and is flagged erroneous
        // unless it is later than Start; GetSlot stores it back as the duration.
        End = new(() => TimeOnly.FromTimeSpan(entry.Duration), end => end > Start.Value ? ErroneousState.False : ErroneousState.True);
    }

    public OnPeakSlot GetSlot() => new(Start.Value, End.Value.ToTimeSpan());

    public VNode Render()
    {
        return Row(
            Start.Render(Translation.OnPeakStart, TunnelStyles.TimeInput),
            End.Render(Translation.OnPeakEnd, TunnelStyles.TimeInput));
    }
}
