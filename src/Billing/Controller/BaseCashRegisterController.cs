/*
 * Lists every cash register from CashRegisterProjection as a read-only card and lets the user open
 * inline forms to add, edit or delete registers. Edit forms live in ActiveForms, keyed by register
 * ID, and take the place of that register's card while open. Add forms carry the default ID, live
 * in NewForms and render below the cards. Each form turns its fields into a register, change or
 * remove command and closes itself through RemoveForm. Subclasses decide how card readers are
 * picked and shown.
 */
using System.Diagnostics.CodeAnalysis;
using BC;
using BC.Billing.CashRegister;
using BC.Billing.CashRegister.Command;
using MainApp.Billing.Style;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace MainApp.Billing.Controller;
using CashRegisterEntry = CashRegisterProjection.CashRegisterEntry;

public abstract class BaseCashRegisterController {
    /// <summary>
    /// Open edit forms by register. An entry here makes RenderForm show the form instead of the
    /// card, so there is at most one form per register.
    /// </summary>
    private readonly Dictionary<AggregateID<CashRegister>, CashRegisterForm> ActiveForms = new();
    /// <summary>
    /// Add forms, which have no register ID yet. Several can be open at once.
    /// </summary>
    private readonly List<CashRegisterForm> NewForms = [];

    public VNode Render() => DOM.Div(
        DOM.Fragment(Projection<CashRegisterProjection>.Instance.Select(RenderForm)),
        DOM.Fragment(NewForms.Select(f => f.Render())),
        DOM.Button(T.Add2(Tr.CashRegister), ButtonType.Primary, () => NewForms.Add(new CashRegisterForm(this, default))));

    private VNode RenderForm(CashRegisterEntry entry) { 
        // While an edit form is open, the card and its edit button are not rendered, so the
        // ActiveForms.Add below never meets a key that is already present.
        if (ActiveForms.TryGetValue(entry.CashRegisterID, out CashRegisterForm? form)) return form.Render();

        return DOM.Div(CashRegisterStyles.RenderCashRegisterCard,
           DOM.Row(BasicStyles.AlignItemsBaseline,
                DOM.H4(entry.Info.Name, CashRegisterStyles.TitleText),
                DOM.IconButton(IconButtonType.Edit, () => ActiveForms.Add(entry.CashRegisterID, new CashRegisterForm(this, entry.CashRegisterID, entry.Info)), CashRegisterStyles.EditIconWrapper)),
            DOM.Fragment(entry.Info.CardReaderIDs.Select(t => DOM.Div(CashRegisterStyles.CardReaderText, RenderCardReader(t)))));
      }

    private void RemoveForm(CashRegisterForm form)
    {
        // A form built with the default ID came from the add button and sits in NewForms. Any
        // other ID is an ActiveForms key.
        if (form.CashRegisterID == default) NewForms.Remove(form);
        else ActiveForms.Remove(form.CashRegisterID);
    }

    private class CashRegisterForm : Form {
        private readonly BaseCashRegisterController Controller;
        public AggregateID<CashRegister> CashRegisterID { get; }
        private readonly EditField<string> Name;
        private readonly EditFieldList<EditField<Guid>> CardReaderIDs;
        public CashRegisterForm(BaseCashRegisterController controller, AggregateID<CashRegister> cashRegisterID) : this(controller, cashRegisterID, new CashRegisterInfo(null, [])) { }
        public CashRegisterForm(BaseCashRegisterController controller, AggregateID<CashRegister> cashRegisterID, CashRegisterInfo info) : base(false) { 
            Controller = controller;
            CashRegisterID = cashRegisterID;
            Name = new EditField<string>(() => info.Name, s => s, ErroneousState.NoWhiteSpaceString);
            CardReaderIDs = new EditFieldList<EditField<Guid>>(() => info.CardReaderIDs.Select(id => new EditField<Guid>(() => id, null, CheckCardReaderID)));
            RegisterForms([CardReaderIDs]);
        }

        private ErroneousState CheckCardReaderID(Guid cardReaderID)
        {
            // Guid.Empty means no reader has been chosen yet. A newly added reader row starts
            // there, so it stays in error until a reader is selected.
            if (cardReaderID == Guid.Empty) return new ErroneousState(true, T.Select2(Tr.CardReader));
            return ErroneousState.False;
        }

        /// <summary>
        /// Puts the name field and the add-reader, cancel, remove and apply buttons in one row.
        /// Below that it shows one column per card reader, with the subclass's picker, a delete
        /// icon and the field's error text. Cancel closes the form without sending any command.
        /// </summary>
        public VNode Render() => DOM.Div(BasicStyles.CardChild,
            DOM.Row(
                Name.Render(T.Name),
                DOM.Button(T.Add2(Tr.CardReader), ButtonType.Primary, () => CardReaderIDs.Add(new EditField<Guid>(() => default, (Func<string, Guid>?)null, CheckCardReaderID))),
                DOM.Button(T.Cancel, ButtonType.Secondary, RemoveForm),
                RenderRemoveButton(),
                DOM.Button(T.Apply, ButtonType.Positive, Apply)),
                DOM.Div(CashRegisterStyles.RegisterContainer, CardReaderIDs.Select(t => DOM.Col(CashRegisterStyles.SingleRegisterColumn,
                    DOM.Row(CashRegisterStyles.SingleRegisterRow, Controller.RenderCardReaderSelection(t), DOM.IconButton(IconButtonType.Delete, () => CardReaderIDs.Remove(t), CashRegisterStyles.RegisterTrashIconWrapper)),
                    DOM.Text(t.ErrorText, BasicStyles.DangerText)))));

        public VNode RenderRemoveButton() {
            VNode btn = DOM.Button(T.Remove, ButtonType.Danger);
            // An unsaved form has nothing to delete, so Remove just closes it. A saved register
            // gets a RemoveCashRegister command, with RemoveForm passed along.
            if (CashRegisterID == default) btn.OnClick = RemoveForm;
            else btn.OnClick = () => new CommandAction(new RemoveCashRegister(CashRegisterID), null, RemoveForm);
            return btn;
        }

        public CommandAction? Apply() {
            // Returns null, so nothing is sent, while any field has an error or nothing was
            // edited.
            if (HasErrors || !HasChanged) return null;
            CashRegisterInfo info = new CashRegisterInfo(Name.Value, CardReaderIDs.Select(f => f.Value).ToArray());
            ACL.ES.ICommand cmd;
            // A default ID marks an add form, so a fresh aggregate ID is created here. Otherwise
            // the existing register is changed.
            if (CashRegisterID == default)
                cmd = new RegisterCashRegister(AggregateID<CashRegister>.Create(), info);
            else
                cmd = new ChangeCashRegister(CashRegisterID, info);
            return new CommandAction(cmd, null, RemoveForm);
        }

        private void RemoveForm() {
            Controller.RemoveForm(this);
        }
    }

    /// <summary>
    /// Subclasses draw the picker that sets a card reader field, and the read-only text for a
    /// stored reader ID.
    /// </summary>
    protected abstract VNode RenderCardReaderSelection(EditField<Guid> cardReaderIDs);
    protected abstract VNode RenderCardReader(Guid cardReaderID);
}
