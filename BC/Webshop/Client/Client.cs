/*
 * Tracks a webshop client's life through events: each Handle method checks the state a command
 * needs and yields the resulting event. The On methods then set the flags that later checks read.
 * The client's info is not kept in the aggregate. ClientProjection builds one read entry per
 * client from the same events, so queries can list clients and their enabled and closed state.
 */
using ACL.ES;
using ACL.Sys;
using BC.Webshop.Client.Command;
using BC.Webshop.Client.Event;

namespace BC.Webshop.Client
{
	/// <summary>A client's name and description in the shop's languages.</summary>
	public record ClientInfo(LocalizableString Name, LocalizableString Description);

	/// <summary>A client of the webshop; it can be disabled, and closed with a reason and reopened.</summary>
	public class Client : Aggregate
	{
		/// <summary>
		/// Set only by ClientOpened and never cleared, so a client ID cannot be opened a second
		/// time.
		/// </summary>
		bool Exists;
		bool IsDisabled;
		bool IsClosed;

		IEnumerable<IAggregateMessage> Handle(OpenClient c)
		{
			Check(!Exists, Tr.ClientExists);
			Validate(c.Info);
			yield return new ClientOpened(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeClient c)
		{
			CheckOpen();
			Validate(c.Info);
			yield return new ClientChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisableClient c)
		{
			CheckOpen();
			// Disabling a client that is already disabled yields no event, so repeating the
			// command does nothing instead of failing.
			if (!IsDisabled) yield return new ClientDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnableClient c)
		{
			CheckOpen();
			if (IsDisabled) yield return new ClientEnabled(c.ID);
		}

		/// <summary>
		/// Closing goes through CheckOpen, so closing a closed client is rejected, while a repeated
		/// disable is not.
		/// </summary>
		IEnumerable<IAggregateMessage> Handle(CloseClient c)
		{
			CheckOpen();
			yield return new ClientClosed(c.ID, c.Reason);
		}

		IEnumerable<IAggregateMessage> Handle(ReopenClient c)
		{
			// Only existence is checked here; reopening a client that is not closed yields
			// nothing.
			Check(Exists, Tr.ClientUnknown);
			if (IsClosed) yield return new ClientReopened(c.ID);
		}

		/// <summary>
		/// Guards every change except reopening: the client must have been opened and must not be
		/// closed.
		/// </summary>
		void CheckOpen()
		{
			Check(Exists, Tr.ClientUnknown);
			Check(!IsClosed, Tr.ClientIsClosed);
		}

		/// <summary>
		/// Fails on null info, a null Name, or a Name whose values are all blank; for example, an
		/// English "  " alongside a German "Kunde" passes because one value is not blank.
		/// </summary>
		static void Validate(ClientInfo info) =>
			Check(info?.Name != null && info.Name.Any(n => !string.IsNullOrWhiteSpace(n.Value)), Tr.ClientNeedsName);

		/// <summary>
		/// ClientChanged has no handler here because no check reads the info.
		/// </summary>
		void On(ClientOpened e) => Exists = true;
		void On(ClientDisabled e) => IsDisabled = true;
		void On(ClientEnabled e) => IsDisabled = false;
		void On(ClientClosed e) => IsClosed = true;
		void On(ClientReopened e) => IsClosed = false;
	}

	public class ClientProjection : EntryProjection<ClientProjection, Client, ClientProjection.ClientEntry>
	{
		/// <summary>
		/// A new entry starts enabled and open; IsEnabled is the inverse of the aggregate's
		/// IsDisabled.
		/// </summary>
		public record ClientEntry(AggregateID<Client> ClientID, ClientInfo ClientInfo, bool IsEnabled = true, bool IsClosed = false);

		/// <summary>Every client, the closed ones too.</summary>
		public IEnumerable<ClientEntry> AllClients => Entries.Values;

		/// <summary>
		/// Assigning by ID means a replayed ClientOpened replaces the entry and resets its flags.
		/// </summary>
		void On(ClientOpened e) => Entries[e.ID] = new(e.ID, e.Info);
		/// <summary>
		/// Each later event replaces the entry with a copy that differs in one field.
		/// </summary>
		void On(ClientChanged e) => Update(e.ID, entry => entry with { ClientInfo = e.Info });
		void On(ClientDisabled e) => Update(e.ID, entry => entry with { IsEnabled = false });
		void On(ClientEnabled e) => Update(e.ID, entry => entry with { IsEnabled = true });
		void On(ClientClosed e) => Update(e.ID, entry => entry with { IsClosed = true });
		void On(ClientReopened e) => Update(e.ID, entry => entry with { IsClosed = false });
	}
}

namespace BC.Webshop.Client.Command
{
	public record OpenClient(AggregateID<Client> ID, ClientInfo Info) : AggregateCommand<Client>(ID);
	public record ChangeClient(AggregateID<Client> ID, ClientInfo Info) : AggregateCommand<Client>(ID);
	public record DisableClient(AggregateID<Client> ID) : AggregateCommand<Client>(ID);
	public record EnableClient(AggregateID<Client> ID) : AggregateCommand<Client>(ID);
	public record CloseClient(AggregateID<Client> ID, string Reason) : AggregateCommand<Client>(ID);
	public record ReopenClient(AggregateID<Client> ID) : AggregateCommand<Client>(ID);
}

namespace BC.Webshop.Client.Event
{
	public record ClientOpened(AggregateID<Client> ID, ClientInfo Info) : AggregateEvent<Client>(ID);
	public record ClientChanged(AggregateID<Client> ID, ClientInfo Info) : AggregateEvent<Client>(ID);
	public record ClientDisabled(AggregateID<Client> ID) : AggregateEvent<Client>(ID);
	public record ClientEnabled(AggregateID<Client> ID) : AggregateEvent<Client>(ID);
	public record ClientClosed(AggregateID<Client> ID, string Reason) : AggregateEvent<Client>(ID);
	public record ClientReopened(AggregateID<Client> ID) : AggregateEvent<Client>(ID);
}
