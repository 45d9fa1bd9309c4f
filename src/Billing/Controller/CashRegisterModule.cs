/*
 * Tracks which cash register the current session uses, reading entries from the shared
 * CashRegisterProjection instance, and renders a dropdown picker when more than one register
 * exists. The constructor seeds the selection from this machine's id. A stored ID that no entry
 * matches falls back to the only register, if there is exactly one. Picking a real register sends
 * a SelectCashRegister command on the application bus.
 */
using System.Linq;
using BC;
using BC.Billing.CashRegister;
using BC.Billing.CashRegister.Command;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.UI.Manager;
using ACL.UI.React;

namespace MainApp.Billing.Controller;

public class CashRegisterModule
{
    private readonly ISessionInfo SessionInfo;

    private AggregateID<CashRegister> _SelectedCashRegisterID;

    public AggregateID<CashRegister> SelectedCashRegisterID
    {
        // Returns the resolved entry's ID rather than the stored field, so an unmatched stored ID
        // yields default or the single register's ID.
        get => SelectedEntry?.CashRegisterID ?? default;
        private set => _SelectedCashRegisterID = value;
    }

    public CashRegisterProjection.CashRegisterEntry SelectedEntry
    {
        get
        {
            if (Projection<CashRegisterProjection>.Instance[_SelectedCashRegisterID] is { } entry)
                return entry;
            // With zero or one register, SingleOrDefault yields null or that register; with two or
            // more, an unmatched selection stays null.
            return NeedsSelection ? null : Projection<CashRegisterProjection>.Instance.SingleOrDefault();
        }
    }

    private static bool NeedsSelection => Projection<CashRegisterProjection>.Instance.Count > 1;
    public bool SelectionDone => !NeedsSelection || SelectedEntry is not null;

    public CashRegisterModule()
    {
    }

    public CashRegisterModule(ISessionInfo sessionInfo)
    {
        SessionInfo = sessionInfo;
        _SelectedCashRegisterID = Projection<CashRegisterProjection>.Instance[SessionInfo.ClientEnvironment.MachineId];
    }

    public VNode Render()
    {
        // Matches NeedsSelection: with fewer than two registers there is nothing to choose.
        if (Projection<CashRegisterProjection>.Instance.Count < 2)
            return null;

        var label = SelectedEntry?.Info.Name ?? T.Select2(Tr.CashRegister);
        return DropdownPickerComponent<CashRegisterProjection.CashRegisterEntry>.Use(
            label, Projection<CashRegisterProjection>.Instance.Prepend(null),
            e => DOM.Text(e is null ? Tr.NoCashRegister : e.Info.Name),
            entry =>
            {
                // Picking the prepended null item clears the selection locally but sends no
                // command.
                SelectedCashRegisterID = entry?.CashRegisterID ?? default;
                if (entry is not null)
                    Application.Bus.Send(new SelectCashRegister(entry.CashRegisterID,
                        SessionInfo?.ClientEnvironment.MachineId));
            });
    }
}
