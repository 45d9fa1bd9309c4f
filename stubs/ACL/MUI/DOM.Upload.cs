// Stand-in for the maker's UI framework (ACL.MUI): file upload input and the manager that receives the file.
using ACL.UI.React;

namespace ACL.MUI;

/// <summary>An uploaded file: its bytes and name.</summary>
public record FileUpload(byte[] Bytes, string FileName);

/// <summary>Receives the files the user picks in a <see cref="DOM.Upload"/> input.</summary>
public class FileUploadManager(Action<FileUpload> onUpload, string? accept = null, bool multiple = false)
{
	public FileUpload? Last { get; private set; }
	public string? Accept { get; } = accept;
	public bool Multiple { get; } = multiple;
	public void Receive(byte[] bytes, string name) => onUpload(Last = new(bytes, name));
}

public static partial class DOM
{
	public static VNode Upload(FileUploadManager manager)
	{
		var input = new VNode("input").WithAttribute("type", "file");
		if (manager.Accept != null) input.WithAttribute("accept", manager.Accept);
		if (manager.Multiple) input.WithAttribute("multiple");
		input.Upload = manager.Receive;
		return input;
	}
}
