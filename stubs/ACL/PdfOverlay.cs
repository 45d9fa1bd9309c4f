// Stand-in for the maker's framework (ACL.PdfOverlay): lays a PDF's pages over a background PDF, through the PDFsharp package.
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;

namespace ACL;

public static class PdfOverlay
{
	/// <summary>Each page of <paramref name="pdf"/> gets the background's page of the same number (its last page for the pages beyond) beneath its content.</summary>
	public static byte[] Overlay(byte[] pdf, byte[] background)
	{
		using var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Modify);
		using var form = XPdfForm.FromStream(new MemoryStream(background));
		for (var i = 0; i < document.PageCount; i++)
		{
			var page = document.Pages[i];
			form.PageNumber = Math.Min(i + 1, form.PageCount);
			using var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Prepend);
			gfx.DrawImage(form, 0, 0, page.Width.Point, page.Height.Point);
		}
		using var result = new MemoryStream();
		document.Save(result);
		return result.ToArray();
	}
}
