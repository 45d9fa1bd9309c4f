/*
 * Collects a customer's name, company, e-mail, phone and address, and renders these fields as one
 * styled container. GetContact packs the current field values into an OrderContactInfo for the
 * order.
 */
using ACL.MUI;
using ACL.MUI.Form;
using static ACL.Sys.Local;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Webshop;

namespace MainApp.Webshop.Controller.CustomFrontends
{
    public class SolbenoContactForm : Form, IContactForm
    {
        /// <summary>
        /// First name, last name, phone and address must not be blank, and the e-mail must be
        /// valid. Company, ZIP, city and country accept any value.
        /// </summary>
        private readonly EditField<string> FirstName = new(() => null, s => s, ErroneousState.NoWhiteSpaceString);
        private readonly EditField<string> LastName = new(() => null, s => s, ErroneousState.NoWhiteSpaceString);
        private readonly EditField<string> Company = new(() => null, s => s);
        private readonly EditField<string> Email = new(() => null, s => s, ErroneousState.NoInvalidEmail);
        /// <summary>
        /// Input passes through PhoneNumberHelper.ParsePhoneNumber before it is stored.
        /// </summary>
        private readonly EditField<string> Phone = new(() => null, PhoneNumberHelper.ParsePhoneNumber, ErroneousState.NoWhiteSpaceString);
        private readonly EditField<string> Address = new(() => null, s => s, ErroneousState.NoWhiteSpaceString);
        private readonly EditField<string> ZIP = new(() => null, s => s);
        private readonly EditField<string> City = new(() => null, s => s);
        private readonly EditField<string> Country = new(() => null, s => s);

        public SolbenoContactForm() : base(true)
        {
        }

        /// <summary>
        /// Positions this form does not collect are passed as null or default. The language comes
        /// from the current session, or from the application default when there is no session.
        /// </summary>
        public OrderContactInfo GetContact() => new(FirstName.Value, LastName.Value, Company.Value, Email.Value, Phone.Value, null, Address.Value, null, default, ZIP.Value, City.Value, Country.Value, null, Session.Instance?.Language ?? Application.Instance.DefaultLanguage);

        public VNode Render(Style? editfields = null, Style? containerStyle = null)
        {
            // Falls back to the W8C style when no field style is given. A supplied container style
            // is combined with the base ContactContainer style.
            var style = editfields ?? BasicStyles.W8C;
            return DOM.Div(Styles.ContactContainer & containerStyle, 
                FirstName.Render(T.FirstName, style), 
                LastName.Render(T.LastName, style),
                Company.Render(Translation.Company, style),
                Email.Render(Translation.Email, style),
                Phone.Render(T.PhoneNumber, style),
                Address.Render(T.Address, style),
                ZIP.Render(T.ZipCode, style),
                City.Render(T.City, style),
                Country.Render(T.Country, style)
            );
        }
    }
}
