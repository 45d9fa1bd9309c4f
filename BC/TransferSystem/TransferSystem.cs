/*
 * Adds and renames transfer systems through commands and events: the aggregate checks each command
 * against its Exists flag and the name rule and yields an event, and TransferSystemProjection
 * keeps one entry per system, building a new entry with the new info on each change.
 */
using ACL.ES;
using BC.TransferSystem.Command;
using BC.TransferSystem.Event;

namespace BC.TransferSystem
{
	public record TransferSystemInfo(string Name);

	/// <summary>Another system (e.g. another drop zone's webshop) that tickets and order items can be transferred to.</summary>
	public class TransferSystem : Aggregate
	{
		/// <summary>
		/// The only state; there is no disable or remove, so a transfer system stays once added.
		/// </summary>
		bool Exists;

		IEnumerable<IAggregateMessage> Handle(AddTransferSystem c)
		{
			Check(!Exists, Tr.TransferSystemExists);
			Validate(c.Info);
			yield return new TransferSystemAdded(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeTransferSystem c)
		{
			Check(Exists, Tr.TransferSystemUnknown);
			Validate(c.Info);
			yield return new TransferSystemChanged(c.ID, c.Info);
		}

		/// <summary>
		/// A null info fails as well, since info?.Name is then null.
		/// </summary>
		static void Validate(TransferSystemInfo info) => Check(!string.IsNullOrWhiteSpace(info?.Name), Tr.TransferSystemNeedsName);

		/// <summary>
		/// TransferSystemChanged needs no handler here, since a change leaves Exists as it is.
		/// </summary>
		void On(TransferSystemAdded e) => Exists = true;
	}

	public record TransferSystemEntry(AggregateID<TransferSystem> TransferSystemID, TransferSystemInfo Info);

	public class TransferSystemProjection : EntryProjection<TransferSystemProjection, TransferSystem, TransferSystemEntry>
	{
		void On(TransferSystemAdded e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(TransferSystemChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
	}
}

namespace BC.TransferSystem.Command
{
	public record AddTransferSystem(AggregateID<TransferSystem> ID, TransferSystemInfo Info) : AggregateCommand<TransferSystem>(ID);
	public record ChangeTransferSystem(AggregateID<TransferSystem> ID, TransferSystemInfo Info) : AggregateCommand<TransferSystem>(ID);
}

namespace BC.TransferSystem.Event
{
	public record TransferSystemAdded(AggregateID<TransferSystem> ID, TransferSystemInfo Info) : AggregateEvent<TransferSystem>(ID);
	public record TransferSystemChanged(AggregateID<TransferSystem> ID, TransferSystemInfo Info) : AggregateEvent<TransferSystem>(ID);
}
