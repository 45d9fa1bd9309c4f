namespace BC;

// Declared by the products work (area 6): tandem products carry the level a tandem instructor needs. The manifest work
// owns this type with its other levels; at the merge its copy replaces this one.
/// <summary>The level of a tandem jump (what the instructor must be cleared for).</summary>
public enum TandemLevel { Unknown, Normal }
