// Stand-in for the maker's framework: a report or printout that a button offers as a download.

/// <summary>Global, as its implementers in src import no common framework namespace (one ACL.Net, the other ACL.UI.React).</summary>
public interface IExport
{
	bool HasValidParameters { get; }
	/// <summary>The file to download (an <see cref="IMimeContent"/>).</summary>
	object GetMimeContent();
}

/// <summary>An export of one given object.</summary>
public interface IExport<in T>
{
	object GetMimeContent(T printObject);
}
