// Stand-in for the maker's framework (ACL.Net): a named piece of content with its MIME type (download, mail attachment).

/// <summary>Content with a file name and MIME type that can write itself to a stream. Global so that it wins over MimeKit.IMimeContent in files importing both.</summary>
public interface IMimeContent
{
	string FileName { get; }
	string MimeType { get; }
	void WriteTo(Stream stream);
}

namespace ACL.Net
{
	/// <summary>In-memory content; null bytes count as empty.</summary>
	public record MimeContent(byte[]? Bytes, string MimeType, string FileName) : IMimeContent
	{
		public void WriteTo(Stream stream) => stream.Write(Bytes ?? []);
	}

	/// <summary>The MIME type of a file by its extension.</summary>
	public static class MimeTypeMapper
	{
		public static string GetMimeType(string fileName) => MimeKit.MimeTypes.GetMimeType(fileName);
	}
}
