using ACL.MUI.Form;
using ACL.UI.React;
using MainApp.Billing.Controller;

namespace MainApp.Manifest.Controller.Backend
{
    /// <summary>
    /// Backend cash register that renders no card-reader UI.
    /// </summary>
    internal class CashRegisterController : BaseCashRegisterController
    {
        /// <summary>
        /// Returning null renders nothing for the card reader or its terminal selection here.
        /// </summary>
        protected override VNode RenderCardReader(Guid terminalID) => null;

        protected override VNode RenderCardReaderSelection(EditField<Guid> terminalIDs) => null;
    }
}
