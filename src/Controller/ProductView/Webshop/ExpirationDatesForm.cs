/*
 * Lets the user pick voucher and ticket expiration dates from ExpirationDateProjection through
 * dropdowns, and yields a new ExpirationDates pair. Each dropdown lists every projection entry
 * behind a leading "None" entry with a default ID. Picking an entry writes its ID straight into
 * the matching field. Titles shown in the dropdowns and on the closed picker all come from
 * GetExpirationTitle.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.MUI.Components;
using ACL.UI.React;
using BC.Billing.ExpirationDate;
using BC.Products;
using BC.Webshop;
using System.Linq;
using ACL.Sys;

namespace MainApp.Controller.ProductView.Webshop
{
    internal partial class ExpirationDatesForm : MUI.Form.Form<ExpirationDates>
    {
        private readonly EditField<AggregateID<ExpirationDate>> VoucherExpirationID;
        private readonly EditField<AggregateID<ExpirationDate>> TicketExpirationID;

        /// <summary>
        /// Null input is replaced by an empty instance, so the field getters below can read Entry
        /// without a null check.
        /// </summary>
        public ExpirationDatesForm(ExpirationDates dates) : base(dates ?? new())
        {
            VoucherExpirationID = new(() => Entry.VoucherExpiration);
            TicketExpirationID = new(() => Entry.TicketExpiration);
        }

        public ExpirationDates NewExpirations() => new(VoucherExpirationID.Value, TicketExpirationID.Value);

        public VNode Render(InternationalString? voucherTitle = null, InternationalString? ticketTitle = null, ACL.UI.React.Style? additionalTitleStyle = null)
        {
            return DOM.Div(
                RenderRow(voucherTitle ?? Translation.VoucherExpiration, VoucherExpirationID, additionalTitleStyle),
                RenderRow(ticketTitle ?? Translation.TicketExpiration, TicketExpirationID, additionalTitleStyle));
        }

        /// <summary>
        /// Renders only the voucher row; the ticket field keeps its stored value and is still
        /// returned by NewExpirations.
        /// </summary>
        public VNode RenderOnlyVoucher(InternationalString? voucherTitle = null, ACL.UI.React.Style? additionalTitleStyle = null)
        {
            return RenderRow(voucherTitle ?? Translation.VoucherExpiration, VoucherExpirationID, additionalTitleStyle);
        }

        private VNode RenderRow(string title, EditField<AggregateID<ExpirationDate>> id, ACL.UI.React.Style? additionalTitleStyle)
        {
            // The prepended entry has a default ID titled None, so choosing it resets the field to
            // default. The list is rebuilt from the projection on every render.
            var expirationDates = Projection<ExpirationDateProjection>.Instance.Prepend(new ExpirationDateProjection.ExpirationDateEntry(new(), new(Translation.None, [])));
            return DOM.Row(MUI.BasicStyles.AlignItemsBaseline,
                DOM.H4(title, ProductStyles.ExpirationDatesText & additionalTitleStyle),
                DropdownPickerComponent<ExpirationDateProjection.ExpirationDateEntry>.Use(GetExpirationTitle(id.Value), expirationDates, entry => DOM.Text(GetExpirationTitle(entry.ExpirationDateID)), entry => id.Value = entry.ExpirationDateID));
        }

        internal static string GetExpirationTitle(AggregateID<ExpirationDate> id)
        {
            var title = Projection<ExpirationDateProjection>.Instance[id]?.Info.Title;
            // Falls back to None for a default ID, for an ID the projection does not contain, or
            // for a blank title.
            return id == default || string.IsNullOrWhiteSpace(title) ? Translation.None : title;
        }
    }
}
