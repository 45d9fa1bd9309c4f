/*
 * Two abstract exporters build their page from the subclass's Render: HtmlPrinter takes no input
 * and HtmlPrinter<T> takes a passed object. Each call renders anew and passes the tree to a
 * BaseHtmlPrinter overload. GetFileName is used only for MIME and folder output.
 */
using System.IO;
using ACL.UI.React;

namespace MainApp.Manifest.Export;

public abstract class HtmlPrinter : BaseHtmlPrinter, IExport
{
    protected abstract string GetFileName();
    protected abstract VNode Render();
    public object GetMimeContent() => InternalPrint(Render(), GetFileName());

    public void Print(Stream stream) => InternalPrint(Render(), stream);
    public void Print(string folderPath) => InternalPrint(Render(), folderPath, GetFileName());
}

public abstract class HtmlPrinter<T> : BaseHtmlPrinter, IExport<T>
{
    protected abstract string GetFileName(T printObject);
    protected abstract VNode Render(T printObject);
    public object GetMimeContent(T printObject) => InternalPrint(Render(printObject), GetFileName(printObject));
    
    public void Print(T printObject, Stream stream) => InternalPrint(Render(printObject), stream);
    public void Print(T printObject, string folderPath) => InternalPrint(Render(printObject), folderPath, GetFileName(printObject));
}
