/*
 * Paste buttons for copying a week of days from SourceStart to a target range. Subclasses supply
 * the command that is sent.
 */
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using static ACL.Sys.Local;
using ACL.UI.React;
using BC.Location;
using BC.Webshop;
using MainApp.Controller;
using MainApp.Webshop.Controller.Backend.Planning.Tunnel;
using static ACL.MUI.DOM;
using static ACL.MUI.DOM.ButtonType;
using static ACL.MUI.DOM.Size;
using static ACL.MUI.Components.ModalComponent;
using static ACL.MUI.BasicStyles;
using static MainApp.Webshop.Controller.Backend.Planning.Tunnel.TunnelStyles;
using static BC.Webshop.Translation;
using ACL.ES;

namespace MainApp.Webshop.Controller.Backend.Planning;

public abstract class WeekCopyFormBase : Form, ICopySource
{
    public DateOnly SourceStart { get; }
    protected readonly DateEditField TargetStart;
    protected readonly DateEditField TargetEnd;

    protected WeekCopyFormBase(DateOnly sourceStart) : base(false)
    {
        SourceStart = sourceStart;
        // Both target fields start empty and are filled only when the advanced modal opens.
        TargetStart = new(() => default);
        TargetEnd = new(() => default);
    }

    /// <summary>
    /// Quick paste sends at once, with no error handler or completion action.
    /// </summary>
    public VNode RenderPaste(int daysPerWeek, DateOnly targetStart) =>
        Button("p", Primary, () => new CommandAction(GetPasteWeekCommand(daysPerWeek, targetStart), null, null));


    protected abstract ICommand GetPasteWeekCommand(int daysPerWeek, DateOnly targetStart);


    /// <summary>
    /// Advanced paste first prefills TargetStart and TargetEnd with the range a quick paste would
    /// use, then opens a modal so the range can be edited. The modal's Paste button sends the
    /// command built from the edited fields and closes the modal. For example, with daysPerWeek 5
    /// and a target start on the 3rd, the fields open as the 3rd to the 7th.
    /// </summary>
    public VNode RenderPasteAdvanced(int daysPerWeek, DateOnly targetStart) =>
        Use(open => Button("p+", Standby, () =>
            {
                TargetStart.Value = targetStart;
                TargetEnd.Value = targetStart.AddDays(daysPerWeek - 1);
                open();
            }), AdvancedWeekCopying, () => Div(Section, TargetStart.Render(Start).WithStyle(TunnelStyles.DateInput),
            TargetEnd.Render(End).WithStyle(TunnelStyles.DateInput)),
            [ACL.MUI.Components.ModalComponent.Cancel, close => RenderPaste(close, daysPerWeek)]);

    private VNode RenderPaste(Action close, int daysPerWeek) =>
        Button(Paste, Primary, () => new CommandAction(GetAdvancedPasteWeekCommand(daysPerWeek), null, close));


    protected abstract ICommand GetAdvancedPasteWeekCommand(int daysPerWeek);
}
