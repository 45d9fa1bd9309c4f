using ACL.ES;

// Stand-ins for two types of the load sheets (area 9, loadsheets helper), only as far as jump requests need them:
// this file goes when BC.Manifest.LoadSheet's own IJump and JumpGroup come in.
namespace BC.Manifest.LoadSheet
{
	/// <summary>One jump (sport, AFF, ...) as a load sheet or a jump request holds it.</summary>
	public interface IJump
	{
		AggregateID<IJump> JumpID { get; }
		IEnumerable<AggregateID<BC.Person.Person>> GetPersons();
	}

	/// <summary>Jumps that go on a load together.</summary>
	public record JumpGroup;
}
