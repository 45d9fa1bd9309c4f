/*
 * Sends each SmsSent event's message on a thread-pool thread, so event handling does not wait on
 * delivery. Failures are logged with the SMS ID.
 */
using ACL.ES;
using ACL.UI.Manager;
using BC.Webshop.Sms;
using BC.Webshop.Sms.Event;
using BC.Webshop;
using GarreMex.SMS;
using System.Threading;

namespace MainApp.Webshop;

public class SmsSender : Listener
{
    static void On(SmsSent @event)
    {
        // The catch sits inside the work item because an unhandled exception on a thread-pool
        // thread would end the process.
        ThreadPool.QueueUserWorkItem(new WaitCallback((obj) =>
        {
            try
            {
                Send(@event.ID, @event.Info);
            }
            catch (Exception e)
            {
                Log.Error(e, $"error sending SMS {@event.ID}");
            }
        }));
    }
    static void Send(AggregateID<Sms> smsID, SmsBase info)
    {
        var smsString = CustomEmailAndPDF.EmailPdfBuilder.GetSmsContent(info);

        var phoneNumber = PhoneNumberHelper.ParsePhoneNumber(info.PhoneNumber);

        var publicRootUrl = ACL.UI.Manager.Application.ArgumentOrSetting("rootUrl");

        // Messages with blank content, or a phone number that parses to blank, are skipped without
        // any log entry.
        if (!string.IsNullOrWhiteSpace(smsString) && !string.IsNullOrWhiteSpace(phoneNumber))
            Application.Instance.Sms.SendMessage(new SmsInfo(smsID.ID, phoneNumber, smsString), publicRootUrl);
    }
}
