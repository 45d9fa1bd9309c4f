// Stand-in for the maker's event-sourcing framework (ACL.ES / ACL.MQ): bus, subscriptions, projections, listeners.
using System.Reflection;
using ACL.ES;

namespace ACL.MQ
{
	public interface IMessageBus
	{
		void Send(ICommand command);
		void Publish(object message);
	}

	/// <summary>Hands a command to its aggregate, stores the events it answers with and passes them on, before returning.</summary>
	public class MessageBus : IMessageBus
	{
		internal Repository? Repository;
		internal readonly List<Action<object, bool>> Subscribers = new();
		readonly object Gate = new();

		public void Send(ICommand command)
		{
			lock (Gate)
			{
				if (command is ICommandGroup group)
				{
					foreach (var c in group.Commands.Where(c => c != null)) Send(c);
					return;
				}
				if (command is not IAggregateCommand aggregateCommand)
					throw new InvalidOperationException("no handler for " + command.GetType().Name);
				var id = aggregateCommand.AggregateID;
				var aggregate = Repository!.Get(id.AggregateType, id.ID);
				foreach (var @event in aggregate.Execute(command))
				{
					if (@event.Timestamp == default) @event.Timestamp = ACL.Sys.Time.Now; // an event keeps a time its aggregate gave it
					Repository.Store.Append(@event);
					Repository.Apply(@event);
					Deliver(@event, false);
				}
			}
		}

		public void Publish(object message)
		{
			lock (Gate) Deliver(message, false);
		}

		internal void Deliver(object message, bool replay)
		{
			foreach (var subscriber in Subscribers) subscriber(message, replay);
		}
	}

	/// <summary>A command made of several; they are sent one after the other.</summary>
	public interface ICommandGroup : ICommand
	{
		IEnumerable<ICommand> Commands { get; }
	}
}

namespace ACL.ES
{
	using ACL.MQ;

	/// <summary>Base of a class whose <c>On(TEvent)</c> methods react to new events (not to the replay at start).</summary>
	public abstract class Listener { }

	public interface IProjection { }

	/// <summary>A singleton built only from events: its <c>On(TEvent)</c> methods update it.</summary>
	public abstract class ProjectionBase<T> : IProjection where T : ProjectionBase<T>
	{
		static T? instance;
		public static T Instance
		{
			get => instance ??= (T)Activator.CreateInstance(typeof(T), true)!;
			internal set => instance = value;
		}
	}

	public abstract class Projection<T> : ProjectionBase<T> where T : Projection<T>
	{
		/// <summary>The same singleton, declared here too so that <c>using static ACL.ES.Projection&lt;X&gt;</c> reaches it.</summary>
		public static new T Instance => ProjectionBase<T>.Instance;
	}

	/// <summary>Finds the projections and listeners among the relevant types, replays the store into them and keeps them up to date.</summary>
	public class SubscriptionManager(Repository repository, MessageBus bus)
	{
		public void Run(IStore store, IEnumerable<Type> relevantTypes)
		{
			var types = relevantTypes.Where(t => t != null && !t.IsAbstract && !t.ContainsGenericParameters).Distinct().ToArray();
			var projections = types.Where(IsProjection).Select(NewProjection).ToArray();
			var listeners = types.Where(t => typeof(Listener).IsAssignableFrom(t))
				.Select(t => (type: t, instance: t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is null ? null : Activator.CreateInstance(t, true)))
				.ToArray();
			bus.Repository = repository;
			bus.Subscribers.Clear();
			bus.Subscribers.Add((message, replay) =>
			{
				foreach (var p in projections) Dispatch.Invoke(p, message);
				if (!replay)
					foreach (var l in listeners)
					{
						try { Dispatch.Invoke(l.instance, message, l.type); }
						catch (Exception e) { Sys.Log.Error(e); }
					}
			});
			foreach (var @event in store.ReadAll())
			{
				repository.Apply(@event);
				bus.Deliver(@event, true);
			}
		}

		static bool IsProjection(Type t)
		{
			for (var b = t.BaseType; b != null; b = b.BaseType)
				if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(ProjectionBase<>) && b.GetGenericArguments()[0] == t) return true;
			return false;
		}

		static object NewProjection(Type t)
		{
			var instance = Activator.CreateInstance(t, true)!;
			typeof(ProjectionBase<>).MakeGenericType(t).GetProperty("Instance")!.SetValue(null, instance);
			return instance;
		}
	}
}
