/*
 * Edits allowed days as a flag value copied from the entry, and each click toggles an entry's
 * flags. Rendering shows three group entries and seven single-bit entries, each highlighted when
 * all its bits are set. An empty set or Every yields null, meaning no restriction.
 */
using System;
using System.Linq;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.React;
using BC.Billing;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;

namespace MainApp.Controller.ProductView;

class DayRestrictionForm : RestrictionBaseForm
    {
        DayRestrictionDays AllowedDays;

        public DayRestrictionForm(DayRestriction entry) : base(entry)
        {
            AllowedDays = entry.AllowedDays;
        }

        public override IRestriction? GetNewRestriction()
        {
            return AllowedDays switch { 0 or DayRestrictionDays.Every => null, _ => new DayRestriction(AllowedDays) };
        }

        public override VNode Render()
        {
            // The single-day entries come from shifting 1 left by 0 to 6; for example, index 2
            // gives flag value 4.
            return DOM.Col(Styles.MY2 & Styles.GapY1,
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    DOM.H4(BC.Webshop.Translation.AllowedDays, ProductStyles.ExpirationDatesText),
                    RenderTypeEntry(DayRestrictionDays.Work).WithStyle(ProductStyles.MarginLeft),
                    RenderTypeEntry(DayRestrictionDays.Weekend),
                    RenderTypeEntry(DayRestrictionDays.Holiday)
                    ),
                DOM.Row(
                    DOM.Fragment(Enumerable.Range(0, 7).Select(index => RenderTypeEntry((DayRestrictionDays)(1 << index))))
                )
            );
        }

        /// <summary>
        /// For a multi-bit group such as Work, HasFlag is true only when all its bits are set. In
        /// that case all of them are cleared; otherwise all of them are set.
        /// </summary>
        private void ValueEntryToggle(DayRestrictionDays type)
        {
            if (AllowedDays.HasFlag(type))
                AllowedDays &= ~type;
            else
                AllowedDays |= type;
        }

        private Style? getStyle(DayRestrictionDays type) =>  AllowedDays.HasFlag(type) ? 
            MarkerStyles.Selected : 
            null;

        private VNode RenderTypeEntry(DayRestrictionDays days)  => DOM.Text(
                DayRestrictionDayTranslation.T(days),
                ProductStyles.TabItem & getStyle(days),
                () => ValueEntryToggle(days));
    }
