// Stand-in for the maker's UI framework (ACL.MUI): the base of an application's style sheet class, with its theme.
using ACL.CSS;
using ACL.UI.React;

namespace ACL.MUI;

/// <summary>A style sheet for a theme; <see cref="GetRules"/> gives the rules of all its <c>Rule[]</c> members (and the basic ones).</summary>
public abstract class StylesBase : BasicStyles
{
	public Theme CurrentTheme { get; }
	protected StylesBase(Theme? theme) => CurrentTheme = theme ?? Theme.LightTheme;
	protected StylesBase(string? theme) : this(Theme.Named(theme)) { }
	public virtual Rule[] GetRules() => StyleRegistry.RulesOf(this);
}

public abstract class StylesBase<T> : StylesBase where T : StylesBase<T>
{
	static StylesBase() => StyleRegistry.Register(typeof(T), false);
	protected StylesBase(Theme? theme) : base(theme) => StyleRegistry.Register(typeof(T), false);
	protected StylesBase(string? theme) : base(theme) => StyleRegistry.Register(typeof(T), false);
}
