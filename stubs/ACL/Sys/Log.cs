// Stand-in for the maker's framework (ACL.Sys): the error log.

namespace ACL.Sys;

public static class Log
{
	public static void Error(Exception e) => Write("error", e.ToString());
	public static void Error(string message) => Write("error", message);
	public static void Error(Exception e, string message) => Write("error", message + ": " + e);
	/// <summary>Logs <paramref name="message"/> and gives <paramref name="fallback"/>, for use inside expressions.</summary>
	public static T Error<T>(string message, T fallback)
	{
		Write("error", message);
		return fallback;
	}

	/// <summary>Logs <paramref name="message"/> and gives the default of <typeparamref name="T"/> (no result), for use inside expressions.</summary>
	public static T Error<T>(string message) => Error(message, default(T)!);

	static void Write(string level, string text) => Console.Error.WriteLine($"{DateTime.Now:O} {level}: {text}");
}

public static class LogExtensions
{
	/// <summary>Logs the message and gives <paramref name="fallback"/> (<c>"... not implemented".Error(fallback)</c> inside a switch).</summary>
	public static T Error<T>(this string message, T fallback) => Log.Error(message, fallback);
}
