using System.Collections;
using ACL.ES;

namespace BC;

/// <summary>A projection that holds one entry per aggregate id, in the order they came.</summary>
public abstract class EntryProjection<TSelf, TAggregate, TEntry> : Projection<TSelf>, IEnumerable<TEntry>
	where TSelf : EntryProjection<TSelf, TAggregate, TEntry>
	where TEntry : class
{
	protected readonly Dictionary<AggregateID<TAggregate>, TEntry> Entries = new();

	public TEntry? this[AggregateID<TAggregate> id] => Entries.GetValueOrDefault(id);
	/// <summary>The entry of <paramref name="id"/>; none when no id is given.</summary>
	public TEntry? this[AggregateID<TAggregate>? id] => id is { } given ? this[given] : null;
	public int Count => Entries.Count;
	public IEnumerator<TEntry> GetEnumerator() => Entries.Values.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	/// <summary>Replaces the entry of <paramref name="id"/> by what <paramref name="change"/> makes of it.</summary>
	protected void Update(AggregateID<TAggregate> id, Func<TEntry, TEntry> change)
	{
		if (Entries.TryGetValue(id, out var entry)) Entries[id] = change(entry);
	}
}
