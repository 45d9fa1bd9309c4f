using ACL.ES;
using BC.Config.Command;
using BC.Config.Event;

namespace BC.Config
{
	/// <summary>One section of the configuration (a tab of a config screen); the newest one set is in force.</summary>
	public interface IConfigInfo { }

	/// <summary>The drop zone's configuration: one aggregate that keeps the current info record of each section.</summary>
	public class Config : Aggregate
	{
		public static readonly AggregateID<Config> SingletonID = new(new Guid("c0f1c0f1-0000-4000-8000-000000000001"));

		IEnumerable<IAggregateMessage> Handle(SetConfig c)
		{
			Check(c.Info != null, Tr.ConfigMissing);
			yield return new ConfigSet(c.ID, c.Info);
		}
	}

	/// <summary>
	/// Base of the manifest's and the webshop's config projections: the sections set so far, by their type;
	/// a section never set answers its defaults.
	/// </summary>
	public abstract class ConfigProjectionBase<TSelf> : Projection<TSelf> where TSelf : ConfigProjectionBase<TSelf>
	{
		readonly Dictionary<Type, IConfigInfo> Sections = new();

		/// <summary>Raised before a new section is stored, then <see cref="ConfigModified"/> after it.</summary>
		public event Action ConfigModificationInProgress;
		public event Action ConfigModified;

		protected TInfo Get<TInfo>(Func<TInfo> defaults) where TInfo : IConfigInfo =>
			Sections.TryGetValue(typeof(TInfo), out var info) ? (TInfo)info : defaults();

		void On(ConfigSet e)
		{
			ConfigModificationInProgress?.Invoke();
			Sections[e.Info.GetType()] = e.Info;
			ConfigModified?.Invoke();
		}
	}
}

namespace BC.Config.Command
{
	public record SetConfig(IConfigInfo Info) : AggregateCommand<Config>(Config.SingletonID);
}

namespace BC.Config.Event
{
	public record ConfigSet(AggregateID<Config> ID, IConfigInfo Info) : AggregateEvent<Config>(ID);
}
