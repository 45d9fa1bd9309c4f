// Stand-in for the framework's background jobs: a Worker is a periodic job of the program that the host finds and starts.
using System.Reflection;

namespace ACL.Sys;

/// <summary>A job that runs on a timer beside the web server (e.g. an import from an outside shop). The host finds every
/// worker class of the program, builds it with the projections its constructor asks for, and keeps its timer running.</summary>
public abstract class Worker
{
	/// <summary>The timer that runs the job; the host keeps it alive.</summary>
	public abstract Timer InitTimer();

	/// <summary>Builds and starts every worker class of <paramref name="assembly"/> whose constructor takes only singletons
	/// (types with a static <c>Instance</c>, as the projections); returns their timers.</summary>
	public static Timer[] StartAll(Assembly assembly) => assembly.GetTypes()
		.Where(t => t.IsSubclassOf(typeof(Worker)) && !t.IsAbstract)
		.Select(Create)
		.Where(w => w != null)
		.Select(w => w!.InitTimer())
		.ToArray();

	static Worker? Create(Type type)
	{
		foreach (var ctor in type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
		{
			var args = ctor.GetParameters().Select(p => Singleton(p.ParameterType)).ToArray();
			if (args.All(a => a != null)) return (Worker)ctor.Invoke(args);
		}
		Log.Error($"worker {type.Name}: no constructor whose arguments the host can give");
		return null;
	}

	static object? Singleton(Type type) => type
		.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null);
}
