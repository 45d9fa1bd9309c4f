using System.Runtime.CompilerServices;
using ACL.Sys;

namespace BC;

/// <summary>The domain's log: errors go to the framework's log; a value without a translation is logged and shown as such.</summary>
public static class Log
{
	public static void Error(Exception e) => ACL.Sys.Log.Error(e);
	public static void Error(string message) => ACL.Sys.Log.Error(message);
	public static void Error(Exception e, string message) => ACL.Sys.Log.Error(e, message);
	public static T Error<T>(string message, T fallback) => ACL.Sys.Log.Error(message, fallback);
	public static T Error<T>(string message) => ACL.Sys.Log.Error<T>(message);

	/// <summary>Logs that a value has no translation (at the caller, once per place) and gives an empty text, which callers also take as
	/// "no further text" (an account movement without extra info).</summary>
	public static InternationalString MissingTranslation([CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
	{
		var place = $"{member} ({Path.GetFileName(file)}:{line})";
		if (Logged.TryAdd(place, true)) ACL.Sys.Log.Error("missing translation in " + place);
		return InternationalString.T("", "");
	}

	static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> Logged = new();
}
