/*
 * Renders a flyout next to a contact form that lists earlier contacts matching the form's current
 * contact, drawn from existing orders and from waivers of configured types. Clicking an entry
 * hands that contact to a callback. The styles class registers its styles once and defines the
 * layout rules. A Left or Right modifier places the flyout on one side of the form.
 */
using ACL.CSS;
using ACL.ES;
using ACL.MUI;
using ACL.UI.React;
using BC;
using BC.Billing.Order;

namespace MainApp.Webshop.Static;

public static class ContactSearchFlyout
{
    public class ContactSearchFlyoutStyles
    {
        public static Style OrderFormSearchBar;
        public static Style FlyoutContainer;
        public static Style Flyout;
        public static Style OldCustomerSearchContainer;
        public static Style OldCustomer;
        public static Style OldCustomerLastName;
        public static Style OldCustomerFirstName; 
        public static Style OldCustomerEmail; 
        public static Style OldCustomerPhone; 
        public static Style Left; 
        public static Style Right; 

        /// <summary>
        /// A static constructor runs before the first access to any static field, so the styles are
        /// registered before RenderSelectOldCustomer reads them.
        /// </summary>
        static ContactSearchFlyoutStyles()
        {
            DOM.RegisterStyles<ContactSearchFlyoutStyles>();
        }

        /// <summary>
        /// Nested "&amp; ." rules size the name, email and phone text inside each entry. "&amp;."
        /// rules apply only when the flyout also carries Left or Right, shifting it 21rem to the
        /// left or 28.5rem to the right.
        /// </summary>
        public Rule[] Rules => DOM.RuleSet(
            DOM.Def(OldCustomerSearchContainer,
                DOM.Position(Position.relative)
            ),
            DOM.Def(OldCustomer,
                DOM.Border("1px solid black"),
                DOM.Padding("0.5rem"),
                DOM.Width("20rem"),
                DOM.MarginBottom("0.2rem"),
                DOM.Overflow(Overflow.hidden),
                DOM.TextOverflow(VTextOverflow.ellipsis),
                DOM.Def($"& .{OldCustomerFirstName}",
                    DOM.Padding("0.5rem"),
                    DOM.Width("5rem")
                ),
                DOM.Def($"& .{OldCustomerLastName}",
                    DOM.Padding("0.5rem"),
                    DOM.Width("7rem")
                ),
                DOM.Def($"& .{OldCustomerEmail}",
                    DOM.Padding("0.5rem"),
                    DOM.Width("15rem")
                ),
                DOM.Def($"& .{OldCustomerPhone}",
                    DOM.Padding("0.5rem"),
                    DOM.Width("5rem")
                )
            ),
            DOM.Def(OrderFormSearchBar,
                DOM.MarginBottom("0.5rem"),
                DOM.Width("19rem")
            ),
            DOM.Def(FlyoutContainer,
                DOM.Position(Position.@fixed)
            ),
            DOM.Def(Flyout,
                DOM.Width("20rem"),
                DOM.MaxHeight("49.7rem"),
                DOM.Position(Position.absolute),
                DOM.BackgroundColor("aliceblue"),
                DOM.OverflowY(Overflow.auto),
                DOM.Def($"&.{Left}",
                    DOM.Left("-21rem")
                ),
               DOM.Def($"&.{Right}",
                   DOM.Left("28.5rem")
               )
            )
        );
    }


    /// <summary>
    /// Scans every order in the projection and yields each contact for which Contains(c) holds but
    /// which is not equal to c, so the form's own contact is left out. Repeats across orders remain
    /// until GetMatchingContacts removes them.
    /// </summary>
    private static IEnumerable<OrderContactInfo> GetMatchingOrderContacts(OrderContactInfo c)
    {
        return Projection<OrderProjection>.Instance
            .Where(o => o.Order.Contact.Contains(c) && o.Order.Contact != c)
            .Select(o => o.Order.Contact);
    }
    /// <summary>
    /// Returns nothing when the configured list of waiver types is null or empty, so waiver matches
    /// appear only once types are configured. Otherwise each waiver of an enabled type that
    /// contains c becomes an OrderContactInfo, with the application's default language, the SMS
    /// opt-out flag from the email config, and several arguments passed as null.
    /// </summary>
    private static IEnumerable<OrderContactInfo> GetMatchingWaiverContacts(ContactInfo c)
    {
        var enabledTypes = Projection<BC.Webshop.Config.ConfigProjection>.Instance.GeneralConfig.EnabledWaiverTypesForContactSearch;
        if(enabledTypes == null || enabledTypes.Length == 0)
            return Enumerable.Empty<OrderContactInfo>();
        
        return Projection<BC.Manifest.SchoolTandem.SchoolTandemProjection>.Instance
            .Where(w=>enabledTypes.Contains(w.WaiverEntry.WaiverType))
            .Where(w => w.Contains(c))
            .Select(w => new OrderContactInfo(w.WaiverEntry.FirstName, w.WaiverEntry.LastName, null, w.WaiverEntry.EMail, w.WaiverEntry.HomePhoneNumber, w.WaiverEntry.WorkPhoneNumber
                , w.WaiverEntry.StreetAddress, null, w.WaiverEntry.DateOfBirth, w.WaiverEntry.ZipCode, w.WaiverEntry.City, w.WaiverEntry.Country, w.WaiverEntry.State,
                ACL.UI.Manager.Application<Application>.Instance.DefaultLanguage, Projection<BC.Webshop.Config.ConfigProjection>.Instance.EmailConfig.OptOutOfSms(), null));
    }
    /// <summary>
    /// Order matches come first, then waiver matches. Distinct uses OrderContactInfo's equality, so
    /// a contact found in several orders, or in both sources, is listed once.
    /// </summary>
    private static IEnumerable<OrderContactInfo> GetMatchingContacts(OrderContactInfo c) => GetMatchingOrderContacts(c).Concat(GetMatchingWaiverContacts(c)).Distinct();

    /// <summary>
    /// Returns null, so nothing is shown, unless the form is in edit mode and has a contact.
    /// showOnLeftSide picks the Left or Right modifier. The LINQ chain runs only when the fragment
    /// enumerates it.
    /// </summary>
    public static VNode? RenderSelectOldCustomer(Controller.Backend.Orchestrator.ContactForm contactForm, Action<BC.Billing.Order.ContactInfo> setContact, bool showOnLeftSide = true)
    {
        if (!contactForm.ShowEdit || contactForm.GetContact() is null)
            return null;

        return ACL.MUI.DOM.Div(ContactSearchFlyoutStyles.OldCustomerSearchContainer,
            ACL.MUI.DOM.Div(ContactSearchFlyoutStyles.FlyoutContainer,
                ACL.MUI.DOM.Div(ContactSearchFlyoutStyles.Flyout & (showOnLeftSide ? ContactSearchFlyoutStyles.Left : ContactSearchFlyoutStyles.Right),
                    ACL.MUI.DOM.Fragment(GetMatchingContacts(contactForm.GetContact()).Select(o =>
                        RenderClickableContact(o?.FirstName, o?.LastName, o?.EMail, o?.Phone1, () => setContact(o))
                    )),
                    ACL.MUI.DOM.Fragment((IEnumerable<VNode>)null)
                )
            )
        );
    }

    /// <summary>
    /// First and last name share a row, the email gets its own row, and the phone follows outside
    /// any row. The click handler sits on the outer bordered div, so the whole entry is clickable.
    /// </summary>
    private static VNode RenderClickableContact(string firstName, string lastName, string email, string? phone, Action onclick)
    {
        return ACL.MUI.DOM.Div(ContactSearchFlyoutStyles.OldCustomer, onclick,
            ACL.MUI.DOM.Row(
                ACL.UI.React.DOM.FlowText(firstName, ContactSearchFlyoutStyles.OldCustomerFirstName),
                ACL.UI.React.DOM.FlowText(lastName, ContactSearchFlyoutStyles.OldCustomerLastName)
            ),
            ACL.MUI.DOM.Row(
                ACL.UI.React.DOM.FlowText(email, ContactSearchFlyoutStyles.OldCustomerEmail)
            ),
            ACL.UI.React.DOM.FlowText(phone, ContactSearchFlyoutStyles.OldCustomerPhone)
        );
    }

}
