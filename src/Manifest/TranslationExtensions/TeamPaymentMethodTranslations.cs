/*
 * Extension that maps each ticket payment method to its translated label, logging a missing
 * translation for any other value.
 */
using BC;
using BC.Team;
using ACL.Sys;

namespace MainApp.Manifest.TranslationExtensions
{
    static class TeamPaymentMethodTranslations
    {
        public static ACL.Sys.InternationalString T(this TicketPaymentMethod type) => type switch
        {
            TicketPaymentMethod.PayPerPerson => Tr.PayPerPerson,
            TicketPaymentMethod.PayAsTeam => Tr.PayAsTeam,
            _ => Log.MissingTranslation()
        };
    }
}
