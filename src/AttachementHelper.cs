/*
 * Turns an attachment name into a download URL. It finds the first attachment file in its
 * projection whose name matches, ignoring case, and appends that file's relative path to the
 * application's root URL.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.NUI;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Message.Attachment.File;
using MainApp.Controller;
using static ACL.MUI.DOM;
using static ACL.NUI.Styles;
using static ACL.MUI.Icons;
using ACL.Sys;
using BC;
using BC.Billing.ProductCatalog;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;
using Newtonsoft.Json.Linq;

namespace MainApp;
internal static class AttachementHelper
{
	internal static string? GetAttachmentUrl(string name)
	{
		var attachment = Projection<AttachmentFileProjection>.Instance.FirstOrDefault(a => string.Equals(a.Info.Name, name, StringComparison.OrdinalIgnoreCase));

		// Null when no attachment name matches.
		return attachment is null ? null : Application<Application>.Instance.RootUrl + "attachments?file=" + attachment.RelativeFilePath;
	}

}
