// Stand-in for the maker's UI framework (ACL.MUI.DOM): downloadable content and the language selection.
using ACL.Sys;
using ACL.UI.React;

namespace ACL.MUI;

public partial class DOM
{
	/// <summary>Content that <paramref name="write"/> writes when it is downloaded or attached; its MIME type follows the file name.</summary>
	public static IMimeContent CreateMimeContent(string fileName, Action<Stream> write) => new WrittenContent(fileName, MimeKit.MimeTypes.GetMimeType(fileName), write);
	record WrittenContent(string FileName, string MimeType, Action<Stream> Write) : IMimeContent
	{
		public void WriteTo(Stream stream) => Write(stream);
	}

	/// <summary>Picks the language in which the fields beside it are edited.</summary>
	public static VNode LanguageSelection(Form.EditField<Languages> language) => EnumPicker(language);
}
