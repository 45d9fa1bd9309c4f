// Stand-in for the maker's UI framework (ACL.MUI.Components): a file chosen in the browser and the field that receives it.
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI.Components;

/// <summary>An uploaded file: its name and bytes.</summary>
public record FileUpload(string FileName, byte[] Bytes);

/// <summary>Receives the file chosen in its field and hands it to <paramref name="onUpload"/>, unless <paramref name="validate"/> returns an
/// error, which is then shown; with <paramref name="showFileName"/> the name of the last file received shows beside the field.</summary>
public class FileUploadManager(Action<FileUpload> onUpload, Func<FileUpload, string?>? validate = null, bool showFileName = false)
{
	public FileUpload? LastUpload { get; private set; }
	public string? Error { get; private set; }

	public void Receive(byte[] bytes, string fileName)
	{
		var upload = new FileUpload(fileName, bytes);
		Error = validate?.Invoke(upload);
		if (Error != null) return;
		onUpload(LastUpload = upload);
	}

	/// <summary>The file input; the page posts the chosen file's bytes back to <see cref="Receive"/>.</summary>
	public VNode Render()
	{
		var input = new VNode("input").WithAttribute("type", "file");
		input.Upload = Receive;
		return Row(input, showFileName && LastUpload != null ? Text(LastUpload.FileName) : null, Error == null ? null : Text(Error, BasicStyles.ErrorText));
	}
}
