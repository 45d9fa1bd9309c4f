/*
 * Maps restriction values to their edit forms, and renders or fills a list of those forms.
 * RestrictionFactory picks a form from the restriction's runtime type. RenderRestrictions wraps
 * each form in a styled row. AddRestrictions tops a list up so that it holds at least one form of
 * each of the three kinds.
 */
using System.Linq;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.MUI.Components;
using static ACL.MUI.DOM;
using ACL.Sys;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;
using static MainApp.Controller.ProductView.Webshop.ProductStyles;
using Tr = BC.Tr;

namespace MainApp.Controller.ProductView {
    /// <summary>
    /// Common base for the restriction forms. The false passed to the base constructor is the
    /// second argument of Form&lt;IRestriction&gt;.
    /// </summary>
    abstract class RestrictionBaseForm : Form<IRestriction> {
        public abstract VNode Render();

        public abstract IRestriction GetNewRestriction();

        protected RestrictionBaseForm(IRestriction entry) : base(entry, false) {
        }
    }
}

namespace MainApp.Controller.ProductView {
    public static class RestrictionHelper {
        /// <summary>
        /// Any restriction type other than the three listed yields null, so callers must check for
        /// null before adding the result to a list.
        /// </summary>
        internal static RestrictionBaseForm RestrictionFactory(IRestriction restriction) =>
            restriction switch {
                DayRestriction dayRestriction => new DayRestrictionForm(dayRestriction),
                TimeRestriction timeRestriction => new TimeRestrictionForm(timeRestriction),
                DateRangeRestriction dateRangeRestriction => new DateRangeRestrictionForm(dateRangeRestriction),
                _ => null
            };

        internal static VNode RenderRestrictions(FormList<RestrictionBaseForm> restrictions) => Fragment(restrictions.Select(s => Row(RestrictionContainer, s.Render())));

        /// <summary>
        /// Only missing kinds are added, so forms already in the list keep their values. Calling
        /// this twice adds nothing the second time.
        /// </summary>
        internal static void AddRestrictions(FormList<RestrictionBaseForm> restrictions) {
            if (!restrictions.OfType<DayRestrictionForm>().Any())
                restrictions.Add(new DayRestrictionForm(new DayRestriction(DayRestrictionDays.All)));

            // The new time and date-range restrictions start with default bounds until the user
            // edits them.
            if (!restrictions.OfType<TimeRestrictionForm>().Any())
                restrictions.Add(new TimeRestrictionForm(new TimeRestriction(default, default)));

            if (!restrictions.OfType<DateRangeRestrictionForm>().Any())
                restrictions.Add(new DateRangeRestrictionForm(new DateRangeRestriction(default, default)));
        }
    }
}
