/*
 * Edits a date-range restriction with two local date-time fields, seeded from the entry, and a
 * toggle. While the toggle is on, each date field is flagged as erroneous if it is left at its
 * default value. When the toggle is off, no errors are shown and the date row is styled invisible.
 * A new restriction is produced only when the toggle is on and at least one date is set; otherwise
 * null is returned.
 */
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;

namespace MainApp.Controller.ProductView;

class DateRangeRestrictionForm : RestrictionBaseForm
    {
        readonly LocalDateTimeEditField Start;
        readonly LocalDateTimeEditField End;
        readonly BoolEditField IsEnabled;

        public DateRangeRestrictionForm(DateRangeRestriction entry) : base(entry)
        {
            Start = new LocalDateTimeEditField(() => entry.Start, GetErroneousState);

            End = new LocalDateTimeEditField(() => entry.End, GetErroneousState);

            // The toggle starts on only when the entry already has both a start and an end.
            IsEnabled = new BoolEditField(() => entry.Start != default && entry.End != default);
        }

        /// <summary>
        /// Both date fields share this validator. It checks the toggle first, so an unset date
        /// counts as an error only while the restriction is enabled.
        /// </summary>
        private ErroneousState GetErroneousState(LocalDateTime dateTime)
        {
            if (!IsEnabled.Value)
                return ErroneousState.False;
            if (dateTime == default)
                return new ErroneousState(true, InternationalString.T("No date and time set", "Kein Datum und Uhrzeit ausgewählt"));
            return ErroneousState.False;
        }

        public override IRestriction? GetNewRestriction()
        {
            // If only Start is set, a restriction is still built, with End left at its default
            // value.
            return IsEnabled.Value && (Start.Value != default || End.Value != default) ?
                new DateRangeRestriction(Start.Value, End.Value) :
                null;
        }

        public override VNode Render()
        {
            return DOM.Row(BasicStyles.AlignItemsBaseline,
                DOM.H4(InternationalString.T("Date range restriction", "Datumseinschränkung"), ProductStyles.ExpirationDatesText),
                IsEnabled.Render(BC.Webshop.Translation.Enabled),
                DOM.Row(
                    IsEnabled.Value ? null : Styles.Invisible,
                    Start.Render(BC.Webshop.Translation.Start, Styles.W48),
                    End.Render(BC.Webshop.Translation.End, Styles.W48))
                );
        }
    }
