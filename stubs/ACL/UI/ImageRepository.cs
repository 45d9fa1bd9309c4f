// Stand-in for the maker's web host (ACL.Net): the files of a folder served under a handler prefix.
namespace ACL.Net;

/// <summary>Answers <c>/{commandName}/{file}</c> with that file of <paramref name="folder"/> (images and other attachments).</summary>
public class ImageRepository(string folder, string commandName)
{
	public string CommandName { get; } = commandName;

	public bool HandleRequest(HttpHandlerArgs args)
	{
		var name = Path.GetFileName(Uri.UnescapeDataString(args.SubPath));
		var path = Path.Combine(folder, name);
		if (name.Length == 0 || !File.Exists(path)) return false;
		args.Response = new HttpResponse(File.ReadAllBytes(path), MimeTypeMapper.GetMimeType(name));
		return true;
	}
}
