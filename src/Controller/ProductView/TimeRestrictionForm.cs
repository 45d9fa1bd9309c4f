/*
 * Edits a time restriction through an enable toggle and start and end time fields, and turns them
 * back into a restriction or null. The toggle starts on only when both stored times are
 * non-default. Each time field's validator reads the toggle, so disabled fields never report
 * errors. When the toggle is off, Render keeps the time fields but styles them invisible.
 */
using BC.OrderItems;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;

namespace MainApp.Controller.ProductView
{
    internal class TimeRestrictionForm : RestrictionBaseForm
    {
        private readonly MUI.Form.TimeEditField Start;
        private readonly MUI.Form.TimeEditField End;
        private readonly MUI.Form.BoolEditField IsEnabled;

        public TimeRestrictionForm(TimeRestriction entry) : base(entry)
        {
            Start = new(() => entry.Start, GetErroneousState);
            End = new(() => entry.End, GetErroneousState);
            IsEnabled = new(() => entry.Start != default && entry.End != default);
        }

        private MUI.Form.ErroneousState GetErroneousState(TimeOnly time)
        {
            // While disabled, nothing is flagged. While enabled, a default TimeOnly (00:00) is an
            // error.
            if (!IsEnabled.Value) return MUI.Form.ErroneousState.False;
            else if (time == default) return new(true, Translation.NoNegativeOrZeroTimeOnly);
            else return MUI.Form.ErroneousState.False;
        }

        public override BC.Billing.Order.IRestriction? GetNewRestriction()
        {
            // Yields null when the form is disabled or both times are default, so an enabled form
            // left at 00:00–00:00 saves no restriction.
            return IsEnabled.Value && (Start.Value != default || End.Value != default) ? new TimeRestriction(Start.Value, End.Value) : null;
        }

        public override ACL.UI.React.VNode Render()
        {
            return MUI.DOM.Row(MUI.BasicStyles.AlignItemsBaseline,
                MUI.DOM.H4(Translation.TimeRestriction, ProductStyles.ExpirationDatesText),
                IsEnabled.Render(Translation.Enabled),
                MUI.DOM.Row(IsEnabled.Value ? null : NUI.Styles.Invisible,
                    Start.Render(Translation.Start),
                    End.Render(Translation.End)));
        }
    }
}
