using ACL.ES;

namespace BC.Manifest.SchoolTandem
{
	// The school tandem aggregate: written out by the half-sheets work (issue "Domain, area 9"); other parts name its id.
	public class SchoolTandem : Aggregate { }
}
