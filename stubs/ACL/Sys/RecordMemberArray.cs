// Stand-in for the maker's framework (ACL.Sys): an array member of a record that compares by its items.
using System.Collections;
using System.Runtime.CompilerServices;

namespace ACL.Sys;

/// <summary>Builds a <see cref="RecordMemberArray{T}"/> from a collection expression (<c>[]</c>, <c>[a, .. b]</c>).</summary>
public static class RecordMemberArray
{
	public static RecordMemberArray<T> Create<T>(ReadOnlySpan<T> items) => new(items.ToArray());
}

[CollectionBuilder(typeof(RecordMemberArray), nameof(RecordMemberArray.Create))]
public class RecordMemberArray<T> : IReadOnlyList<T>, IEquatable<RecordMemberArray<T>>
{
	readonly T[] Items;

	public RecordMemberArray(IEnumerable<T> items) => Items = items?.ToArray() ?? [];

	public T this[int index] => Items[index];
	public int Count => Items.Length;
	public int Length => Items.Length;
	public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();

	public bool Equals(RecordMemberArray<T>? other) => other is not null && Items.SequenceEqual(other.Items);
	public override bool Equals(object? obj) => obj is RecordMemberArray<T> other && Equals(other);
	public override int GetHashCode() => Items.Aggregate(Items.Length, (h, i) => HashCode.Combine(h, i));
	public static bool operator ==(RecordMemberArray<T>? a, RecordMemberArray<T>? b) => a?.Equals(b) ?? b is null;
	public static bool operator !=(RecordMemberArray<T>? a, RecordMemberArray<T>? b) => !(a == b);

	public static implicit operator RecordMemberArray<T>(T[]? items) => items == null ? null! : new(items);
	public static implicit operator T[](RecordMemberArray<T>? array) => array?.Items.ToArray()!;
}
