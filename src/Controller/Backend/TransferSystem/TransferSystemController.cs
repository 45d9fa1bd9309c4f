/*
 * Lists the transfer systems from the projection and edits one at a time in a form shown beside
 * the list. The add button opens an empty form, and each row's edit button opens a form filled
 * from that entry. Closing sets the controller's form back to null. The form turns its name field
 * into an add command for a new system or a change command for an existing one.
 */
using BC.TransferSystem.Command;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.MUI.Form.Implementation;
using ACL.NUI;
using ACL.UI.React;
using BC;
using BC.TransferSystem;
using ACL.ES;
using System;
namespace MainApp.Controller.Backend.TransferSystem
{
    class TransferSystemForm : Form
    {
        private readonly AggregateID<BC.TransferSystem.TransferSystem> ID;
        private readonly EditField<string> Name;
        private string? CommandError;
        
        public TransferSystemForm() : this(default, null) { }
        public TransferSystemForm(TransferSystemEntry entry) : this(entry.TransferSystemID, entry.Info) { }
        /// <summary>
        /// A default ID marks a new system, and a null info starts the name field empty.
        /// </summary>
        private TransferSystemForm(AggregateID<BC.TransferSystem.TransferSystem> id, TransferSystemInfo? info) : base(setInitialErrors: false)
        {
            ID = id;
            Name = new (() => info?.Name, s => s, ErroneousState.NoWhiteSpaceString);
        }

        public VNode Render(Action closeForm) => DOM.Div(
            Name.Render(BC.Webshop.Translation.Name),
            DOM.Row(
                DOM.Button(T.Apply, DOM.ButtonType.Success, () => new CommandAction(Apply(), e=>CommandError = e.Message,  closeForm)),
                DOM.Button(T.Cancel, DOM.ButtonType.Secondary,closeForm)
        ));

        /// <summary>
        /// Returns null while the name has errors. A default ID gives AddTransferSystem with a
        /// newly created ID; any other ID gives ChangeTransferSystem.
        /// </summary>
        private ICommand? Apply()
        {
            if (HasErrors) return null;
            else if (ID == default) return new AddTransferSystem(AggregateID<BC.TransferSystem.TransferSystem>.Create(),GetInfo());
            else return new ChangeTransferSystem(ID, GetInfo());
        }

        private TransferSystemInfo GetInfo()
        {
            return new(Name.Value);
        }
    }
    class TransferSystemController
    {
        private TransferSystemForm? Form;

        public VNode Render() => DOM.Row(Styles.HFull & Styles.GapX8,
        DOM.ScrollContainer(DOM.Row(Styles.ItemsBaseline & Styles.GapX2,
            DOM.H4("_Transfer Systems"),
            DOM.IconButton(DOM.IconButtonType.Add, ()=>Form = new ())),
            DOM.Col(Projection<TransferSystemProjection>.Instance.Select(RenderSystem))),
        Form?.Render(()=>Form = null));
        private VNode RenderSystem(TransferSystemEntry entry) => DOM.Row(Styles.ItemsBaseline & Styles.GapX2,
            DOM.Text(entry.Info.Name),
            DOM.IconButton(DOM.IconButtonType.Edit, ()=>Form = new (entry), Styles.MLAuto));
    }
}
