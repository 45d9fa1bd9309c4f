/*
 * Listens for EmailSent events and sends each generated mail on a thread-pool thread after a
 * five-second pause. The mail is built from the event data, BCC addresses are picked from the
 * webshop config or the message template, and the result is passed to Mailer.Send. Any exception
 * is logged and reported back by sending a FailEmailSending command on the bus, so failures are
 * recorded rather than thrown to the caller.
 */
using System.Linq;
using BC.Message.Template;
using BC.Webshop.Email;
using ACL.EMailEngine;
using ACL.ES;
using ACL.MUI;
using ACL.Net;
using ACL.UI.Manager;
using JetBrains.Annotations;
using MimeKit;

namespace MainApp.Webshop;

using System;
using System.Threading;
using System.Diagnostics;
using ACL.MQ;
using BC.Webshop.Config;
using BC.Webshop.Email.Command;
using BC.Webshop.Email.Event;

[UsedImplicitly]
public class EMailSender : Listener
{
    private static void On(EmailSent @event)
    {
	    // Queues the send so the event handler returns without waiting for the delay, the PDF
	    // build or the mail server.
	    ThreadPool.QueueUserWorkItem(_ => SendWork(@event.GeneratedEmail.OrderID, @event.GeneratedEmail, @event.ID));
    }  
    
    private static void SendWork(AggregateID<BC.Billing.Order.Order> orderID, EmailBase mail, AggregateID<BC.Webshop.Email.Email> emailID)
    {
		try
		{
			Thread.Sleep(TimeSpan.FromSeconds(5));
			Debug.WriteLine($"Emailsender Sendwork {orderID}");
			
			var email = CustomEmailAndPDF.EmailPdfBuilder.BuildMail(mail, false);
			// A null build result ends the work silently: nothing is sent and no FailEmailSending
			// command is issued.
			if (email == null)
			{
				Debug.WriteLine($"Emailsender Sendwork email is null {orderID}");
				return;
			}

			var (recipient, subject, body, replyTo, imageList) = email;
		    
		    MailboxAddress[]? bccAdresses = null;
		    var config = Projection<ConfigProjection>.Instance.EmailConfig;

		    // The config's default BCC address is the starting list; an empty array when none is
		    // set.
		    var emailBCCsToAdd = config.DefaultBccEmailAddress != null
			    ? [config.DefaultBccEmailAddress]
			    : Array.Empty<string>();

		    bool bccGloballyEnabled = false;
		    
		    // Automatic mails take the BCC switch from their template, and a non-empty template
		    // override list replaces the default. Manual mails use the config flag. Any other
		    // mail, or an automatic mail whose template is not found, keeps the switch off.
		    if (mail is AutomaticEmail automaticEmail && 
		        Projection<MessageTemplateProjection>.Instance[automaticEmail.TemplateID] is { } messageTemplateEntry)
		    {
			    bccGloballyEnabled = messageTemplateEntry.Info.Email.BccEnabled;
			    if (messageTemplateEntry.Info.Email.BccOverrides is { } templateBccs && templateBccs.Any())
			    {
				    emailBCCsToAdd = templateBccs;
			    }
		    }
		    else if (mail is ManualEmail)
		    {
			    bccGloballyEnabled = config.SendBccForManualEmails;
		    }

		    // Both conditions are needed: a template with BccEnabled but no overrides and no
		    // default address still sends without BCC.
		    if (emailBCCsToAdd.Any() && bccGloballyEnabled)
		    {
			    //set bcc if needed
			    bccAdresses = emailBCCsToAdd.Select(bcc => new MailboxAddress(null, bcc)).ToArray();
		    }
		    
		    var serverAnswer = Mailer.Send(new MailboxAddress(null, recipient), subject, body!, replyTo: replyTo,
			    imageList.Cast<IMimeContent>(), bccAddresses: bccAdresses);
		    Debug.WriteLine(serverAnswer);
			Debug.WriteLine($"Emailsender Sendwork done {orderID} to {recipient} with {subject}");
		}
		catch (Exception e)
		{
			// Non-automatic mails look up the default template ID, so kind may be null in the log
			// message.
			var kind = (Projection<MessageTemplateProjection>.Instance[(mail as AutomaticEmail)?.TemplateID ?? default])?.Info.Kind;
			BC.Log.Error(e, $"error sending {kind} mail {orderID}");
			Application.Bus.Send(new FailEmailSending(emailID, orderID, e.Message, e.ToString()));
		}


    }
}
