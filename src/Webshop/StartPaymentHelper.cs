/*
 * Starts payments in the external payment engine from billing data. The billing overload builds a
 * PaymentInfo from the contact and amount, and maps the handling type to an engine payment method.
 * The engine's payment ID is stored on the billing payment through a bus command. The session then
 * redirects the browser to the external payment page.
 */
extern alias PaymentEngine;
using System;
using ACL.ES;
using ACL.UI.Manager;
using BC.Billing.Payment;
using Payment = PaymentEngine::Payment;
using PaymentInfo = PaymentEngine::Payment.PaymentInfo;
using PaymentMethod = PaymentEngine::Payment.PaymentMethod;

using P = BC.Billing.Payment;

namespace MainApp.Webshop;

internal static class StartPaymentHelper
{
    public static void StartPayment(PaymentInfo paymentInfo, Action<string> onIDPayment)
    {
        // A current session is required, because both the return URL and the redirect come from
        // it.
        var session = BaseSession<Session>.Instance!;
        // The engine reports its payment ID here and gets back the URL to return to. For example,
        // ParentURL "/shop" and ID "abc" give "/shop?IDPayment=abc".
        Payment.Engine.StartPayment(paymentInfo, session.StaticRootURL, idPayment =>
        {
            onIDPayment(idPayment);
            return $"{session.ParentURL}?IDPayment={idPayment}";
        }, url =>
        {
            System.Diagnostics.Debug.WriteLine("Go to external payment url " + url);
            BaseSession<Session>.Instance.GotoUrl(url);                
        }, null);
    }

    public static PaymentMethod Parse(this EnginePaymentHandlingType paymentHandlingType)
    {
        // Cash and credit card both map to HobexMobile. Any unlisted handling type maps to
        // HobexWeb.
        return paymentHandlingType switch
        {
            EnginePaymentHandlingType.ExternalService => PaymentMethod.ExternalService,
            EnginePaymentHandlingType.Cash => PaymentMethod.HobexMobile,
            EnginePaymentHandlingType.OnlinePaymentPayPal => PaymentMethod.HobexPayPal,
            EnginePaymentHandlingType.OnlinePaymentCreditCard => PaymentMethod.HobexMobile,
            EnginePaymentHandlingType.VoucherCode => PaymentMethod.Voucher,
            _ => PaymentMethod.HobexWeb,
        };
    }

    public static void StartPayment(AggregateID<P.Payment> id, decimal amount, BC.Billing.Order.ContactInfo contact, EnginePaymentHandlingType paymentHandlingType, string invoiceNumber)
    {
        var paymentInfo = new PaymentInfo() 
        {
            Amount = amount,
            FirstName = contact.FirstName,
            LastName = contact.LastName,
            Street = contact.AddressLine1,
            City = contact.City,
            Country = contact.Country,
            State = contact.StateRegion,
            ZipCode = contact.ZIP,
            Description = $"Rechnungsnummer: {invoiceNumber}, ZahlungsID: {id}",
            PaymentMethod = paymentHandlingType.Parse()
        };

        
        // Links the engine's payment ID to the billing payment aggregate, so the returning
        // IDPayment can be matched to it.
        StartPayment(paymentInfo, (paymentID) => Application.Bus.Send(new P.Command.SetPaymentReferenceNumber(id, paymentID)));
    }
}
