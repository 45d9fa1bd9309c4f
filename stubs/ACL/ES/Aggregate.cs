// Stand-in for the maker's event-sourcing framework (ACL.ES): aggregates and their dispatch.
using System.Collections.Concurrent;
using System.Reflection;

namespace ACL.ES;

/// <summary>
/// Base of an aggregate: <c>Handle(TCommand)</c> methods check a command against the state and return the events;
/// <c>On(TEvent)</c> methods change the state.
/// </summary>
public abstract class Aggregate
{
	public Guid ID { get; internal set; }

	/// <summary>Refuses a command: the caller sees <paramref name="message"/>.</summary>
	protected static Exception Reject(string message) => new CommandRejectedException(message);

	protected static void Check(bool condition, string message)
	{
		if (!condition) throw Reject(message);
	}

	internal IEnumerable<IAggregateMessage> Execute(ICommand command)
	{
		var method = Dispatch.Find(GetType(), "Handle", command.GetType())
			?? throw new InvalidOperationException($"{GetType().Name} has no Handle({command.GetType().Name})");
		object? result;
		try { result = method.Invoke(this, [command]); }
		catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
		return result switch
		{
			null => [],
			IAggregateMessage one => [one],
			IEnumerable<IAggregateMessage> many => many.ToArray(),
			System.Collections.IEnumerable many => many.Cast<IAggregateMessage>().ToArray(),
			_ => throw new InvalidOperationException("Handle must return events")
		};
	}

	internal void Apply(IAggregateMessage @event) => Dispatch.Invoke(this, @event);
}

/// <summary>Finds and calls the <c>On</c>/<c>Handle</c> method whose parameter fits a message best.</summary>
public static class Dispatch
{
	static readonly ConcurrentDictionary<(Type, string, Type), MethodInfo?> Cache = new();
	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	public static MethodInfo? Find(Type target, string name, Type argument) => Cache.GetOrAdd((target, name, argument), key =>
	{
		MethodInfo? best = null;
		for (var t = key.Item1; t != null; t = t.BaseType)
			foreach (var m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
			{
				if (m.Name != key.Item2 || m.IsGenericMethodDefinition) continue;
				var p = m.GetParameters();
				if (p.Length != 1 || !p[0].ParameterType.IsAssignableFrom(key.Item3)) continue;
				if (best == null || best.GetParameters()[0].ParameterType.IsAssignableFrom(p[0].ParameterType)) best = m;
			}
		return best;
	});

	public static bool Invoke(object? target, object message, Type? targetType = null)
	{
		var method = Find(targetType ?? target!.GetType(), "On", message.GetType());
		if (method == null) return false;
		try { method.Invoke(method.IsStatic ? null : target, [message]); }
		catch (TargetInvocationException e) when (e.InnerException != null)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}
}

/// <summary>Keeps every aggregate in memory, built from its events.</summary>
public class Repository(IStore store)
{
	readonly Dictionary<(Type, Guid), Aggregate> Aggregates = new();
	public IStore Store { get; } = store;

	public Aggregate Get(Type aggregateType, Guid id)
	{
		lock (Aggregates)
		{
			if (!Aggregates.TryGetValue((aggregateType, id), out var aggregate))
			{
				aggregate = (Aggregate)Activator.CreateInstance(aggregateType, true)!;
				aggregate.ID = id;
				Aggregates[(aggregateType, id)] = aggregate;
			}
			return aggregate;
		}
	}

	internal void Apply(IAggregateMessage @event)
	{
		var id = @event.AggregateID;
		if (typeof(Aggregate).IsAssignableFrom(id.AggregateType))
			Get(id.AggregateType, id.ID).Apply(@event);
	}
}
