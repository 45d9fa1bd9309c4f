// Stand-in for the maker's event-sourcing framework (ACL.ES): several commands sent as one.
using ACL.MQ;

namespace ACL.ES;

/// <summary>Commands the bus sends one after the other; a refused one stops the rest. <see cref="Better"/> marks commands that belong together.</summary>
public class BatchCommand(bool better, IEnumerable<ICommand?> commands) : ICommandGroup
{
	public bool Better { get; } = better;
	public ICommand[] Commands { get; } = commands.Where(c => c != null).ToArray()!;
	IEnumerable<ICommand> ICommandGroup.Commands => Commands;

	public BatchCommand(params ICommand?[] commands) : this(false, commands) { }
	public BatchCommand(bool better, params ICommand?[] commands) : this(better, (IEnumerable<ICommand?>)commands) { }
	public BatchCommand(IEnumerable<ICommand?> commands) : this(false, commands) { }
}
