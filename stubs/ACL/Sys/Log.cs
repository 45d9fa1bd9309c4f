// Stand-in for the maker's framework (ACL.Sys): the error log.
namespace ACL.Sys;

public static class Log
{
	public static void Error(Exception e) => Write("error", e.ToString());
	public static void Error(string message) => Write("error", message);
	/// <summary>Logs <paramref name="message"/> and gives <paramref name="fallback"/>, for use inside expressions.</summary>
	public static T Error<T>(string message, T fallback)
	{
		Write("error", message);
		return fallback;
	}

	static void Write(string level, string text) => Console.Error.WriteLine($"{DateTime.Now:O} {level}: {text}");
}
