/*
 * Downloads one booking web page and parses it into an HTML document, shared through a lazily
 * created instance. The download runs synchronously when the instance is built, so the first read
 * of Instance blocks on the network. If the download or parsing throws, no instance is stored and
 * the next access tries again.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using BC.Products;
using System.Net;
using ACL.ES;
using AngleSharp;
using BC.Webshop;
using MainApp.Webshop.Controller.CustomFrontends.TakeOff;
using ACL.TemplateEngine;

namespace MainApp.Webshop.Controller.CustomFrontends;

class WebsiteIntegration
{
    static WebsiteIntegration _Instance;
    static readonly object LockObject = new object();        
    public IHtmlDocument Doc { get; private set; } 
    public WebsiteIntegration()
    {
        // The download sends the current process's default credentials.
        using (var client = new WebClient
               {
                   UseDefaultCredentials = true
               })
        {
            var result = client.DownloadString(@"https://booking.example/web/");
            Doc = Renderer.HtmlDocFromString(result);
        }
    }

    public static WebsiteIntegration Instance
    {
        get
        {
            if (_Instance == null)
            {
                // The second null check inside the lock stops a thread that waited on the lock
                // from building another instance after the first thread finished.
                lock (LockObject) 
                {
                    if (_Instance == null) _Instance = new WebsiteIntegration();
                }
            }
            return _Instance;
        }
    }
}
