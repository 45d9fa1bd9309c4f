namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public static class LetExtension
{
	/// <summary>Runs <paramref name="action"/> with <paramref name="value"/> (for use after <c>?.</c>: only when there is a value).</summary>
	public static void Let<T>(this T value, Action<T> action) => action(value);
}
