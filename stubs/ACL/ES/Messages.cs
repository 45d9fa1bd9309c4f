// Stand-in for the maker's event-sourcing framework (ACL.ES): ids, commands, events.
using Newtonsoft.Json;

namespace ACL.ES;

public interface IAggregateID
{
	Guid ID { get; }
	Type AggregateType { get; }
}

/// <summary>The id of one aggregate of type <typeparamref name="T"/>; <c>default</c> is "none".</summary>
[JsonConverter(typeof(Converters.AggregateIDJsonConverter))]
public readonly record struct AggregateID<T>(Guid ID) : IAggregateID, IComparable<AggregateID<T>>
{
	public static AggregateID<T> Create() => new(Guid.NewGuid());
	public static AggregateID<T> Parse(string s) => new(Guid.Parse(s));
	public Type AggregateType => typeof(T);
	public bool IsEmpty => ID == Guid.Empty;
	public int CompareTo(AggregateID<T> other) => ID.CompareTo(other.ID);
	public override string ToString() => ID.ToString();
}

public interface ICommand { }

public interface IAggregateCommand : ICommand
{
	IAggregateID AggregateID { get; }
}

/// <summary>A command for the aggregate named by <typeparamref name="T"/>; its <c>Handle</c> answers it with events.</summary>
public abstract record AggregateCommand<T>(AggregateID<T> ID) : IAggregateCommand
{
	[JsonIgnore] public IAggregateID AggregateID => ID;
}

public interface IAggregateMessage
{
	IAggregateID AggregateID { get; }
	DateTimeOffset Timestamp { get; set; }
}

/// <summary>An event of the aggregate <typeparamref name="T"/>; the store sets its <see cref="Timestamp"/>.</summary>
public abstract record AggregateEvent<T>(AggregateID<T> ID) : IAggregateMessage
{
	[JsonIgnore] public IAggregateID AggregateID => ID;
	public DateTimeOffset Timestamp { get; set; }
}

/// <summary>A command refused by its aggregate; its message is shown to the user.</summary>
public class CommandRejectedException(string message) : Exception(message);
