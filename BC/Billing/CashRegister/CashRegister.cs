/*
 * Keeps the drop zone's cash registers as event-sourced aggregates: each command handler checks
 * the register's state and the given info, then yields one event, and the On methods replay those
 * events into the Exists and IsRemoved flags. CashRegisterProjection replays the same events into
 * entries by id and remembers which register each machine selected last. Registration has to come
 * first; once a register is removed, changing, removing or selecting it is refused.
 */
using ACL.ES;
using BC.Billing.CashRegister.Command;
using BC.Billing.CashRegister.Event;

namespace BC.Billing.CashRegister
{
	/// <summary>A till: its name and the card readers (payment terminals, by their id) that take card payments at it.</summary>
	public record CashRegisterInfo(string Name, Guid[] CardReaderIDs);

	/// <summary>A cash register of the drop zone; payments are booked on the register the machine has selected.</summary>
	public class CashRegister : Aggregate
	{
		/// <summary>
		/// Exists is set on registration and never cleared, and IsRemoved is never reset, so a
		/// removed register cannot be registered again under the same id.
		/// </summary>
		bool Exists;
		bool IsRemoved;

		IEnumerable<IAggregateMessage> Handle(RegisterCashRegister c)
		{
			Check(!Exists, Tr.CashRegisterExists);
			Validate(c.Info);
			yield return new CashRegisterRegistered(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeCashRegister c)
		{
			CheckPresent();
			Validate(c.Info);
			yield return new CashRegisterChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(RemoveCashRegister c)
		{
			CheckPresent();
			yield return new CashRegisterRemoved(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(SelectCashRegister c)
		{
			CheckPresent();
			// A null or empty MachineId passes the presence check but yields no event, so the
			// command succeeds without any effect.
			if (!string.IsNullOrEmpty(c.MachineId)) yield return new CashRegisterSelected(c.ID, c.MachineId);
		}

		void CheckPresent() => Check(Exists && !IsRemoved, Tr.CashRegisterUnknown);

		static void Validate(CashRegisterInfo info)
		{
			Check(!string.IsNullOrWhiteSpace(info.Name), Tr.CashRegisterNeedsName);
			// A null array or any Guid.Empty reader id fails this check; an empty array passes, so
			// a register may have no card readers at all.
			Check(info.CardReaderIDs is not null && info.CardReaderIDs.All(id => id != Guid.Empty), Tr.CardReaderMissing);
			// Example: readers [a, b, a] give 2 distinct ids against a length of 3, so the check
			// fails with CardReaderTwice.
			Check(info.CardReaderIDs.Distinct().Count() == info.CardReaderIDs.Length, Tr.CardReaderTwice);
		}

		void On(CashRegisterRegistered e) => Exists = true;
		void On(CashRegisterRemoved e) => IsRemoved = true;
	}

	public class CashRegisterProjection : EntryProjection<CashRegisterProjection, CashRegister, CashRegisterProjection.CashRegisterEntry>
	{
		public record CashRegisterEntry(AggregateID<CashRegister> CashRegisterID, CashRegisterInfo Info);

		/// <summary>
		/// Machine entries stay here after their register is removed; the indexer above hides them
		/// by checking Entries, which removal does clear.
		/// </summary>
		readonly Dictionary<string, AggregateID<CashRegister>> SelectedByMachine = new();

		/// <summary>The cash register that the machine <paramref name="machineId"/> selected last, if it still exists.</summary>
		public AggregateID<CashRegister> this[string machineId] =>
			machineId != null && SelectedByMachine.TryGetValue(machineId, out var id) && Entries.ContainsKey(id) ? id : default;

		void On(CashRegisterRegistered e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(CashRegisterChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(CashRegisterRemoved e) => Entries.Remove(e.ID);
		/// <summary>
		/// Selecting another register replaces the machine's earlier choice; one machine maps to
		/// one register at a time.
		/// </summary>
		void On(CashRegisterSelected e) => SelectedByMachine[e.MachineId] = e.ID;
	}
}

namespace BC.Billing.CashRegister.Command
{
	public record RegisterCashRegister(AggregateID<CashRegister> ID, CashRegisterInfo Info) : AggregateCommand<CashRegister>(ID);
	public record ChangeCashRegister(AggregateID<CashRegister> ID, CashRegisterInfo Info) : AggregateCommand<CashRegister>(ID);
	public record RemoveCashRegister(AggregateID<CashRegister> ID) : AggregateCommand<CashRegister>(ID);
	/// <summary>The machine <paramref name="MachineId"/> books its payments on this cash register from now on.</summary>
	public record SelectCashRegister(AggregateID<CashRegister> ID, string MachineId) : AggregateCommand<CashRegister>(ID);
}

namespace BC.Billing.CashRegister.Event
{
	public record CashRegisterRegistered(AggregateID<CashRegister> ID, CashRegisterInfo Info) : AggregateEvent<CashRegister>(ID);
	public record CashRegisterChanged(AggregateID<CashRegister> ID, CashRegisterInfo Info) : AggregateEvent<CashRegister>(ID);
	public record CashRegisterRemoved(AggregateID<CashRegister> ID) : AggregateEvent<CashRegister>(ID);
	public record CashRegisterSelected(AggregateID<CashRegister> ID, string MachineId) : AggregateEvent<CashRegister>(ID);
}
