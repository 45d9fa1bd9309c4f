/*
 * Renders a VNode tree through PageBuilder with the subclass's CSS rules and writes the result as
 * UTF-8 text to a stream, to a file in a folder, or as MIME content whose callback supplies the
 * stream.
 */
using System.IO;
using System.Text;
using ACL.CSS;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MQ;
using ACL.UI.React;

namespace MainApp.Manifest.Export;

public abstract class BaseHtmlPrinter
{
    public virtual bool HasValidParameters => true;
    protected abstract Rule[]? GetRules();

    protected object InternalPrint(VNode content, string fileName) =>
        DOM.CreateMimeContent(fileName, stream => InternalPrint(content, stream));

    protected void InternalPrint(VNode content, Stream stream)
    {
        var pb = new PageBuilder(content, GetRules(), null, null);

        // Disposing the writer flushes the text and, by StreamWriter's default, also closes the
        // passed stream.
        using var writer = new StreamWriter(stream, Encoding.UTF8);
        writer.Write(pb.Build());
    }

    protected void InternalPrint(VNode content, string folderPath, string fileName)
    {
        using var fileStream = File.Create(Path.Combine(
            folderPath,
            fileName));
        
        InternalPrint(content, fileStream);
    }
}
