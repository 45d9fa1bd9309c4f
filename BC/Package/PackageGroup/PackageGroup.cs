using ACL.ES;

namespace BC.Package.PackageGroup;

// Named by the products work (area 6), whose tandem products refer to their camera package group by id; the packages
// work writes this aggregate out. At the merge its copy replaces this one.
public class PackageGroup : Aggregate;
