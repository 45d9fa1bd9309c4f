// Stand-in for the maker's UI framework (ACL.UI.React / ACL.CSS): CSS classes and rules.
using System.Reflection;
using System.Text;

namespace ACL.UI.React
{
	/// <summary>A CSS class (or several, when combined with <c>&amp;</c>).</summary>
	public class Style
	{
		static int Counter;
		public IReadOnlyList<string> ClassNames { get; }

		public Style(string name) => ClassNames = [Sanitize(name)];
		Style(IEnumerable<string> names) => ClassNames = names.Distinct().ToArray();
		public Style() : this("s" + Interlocked.Increment(ref Counter)) { }

		public string Name => ClassNames[0];
		public string Selector => string.Concat(ClassNames.Select(c => "." + c));

		public static Style operator &(Style? a, Style? b) => a == null ? b! : b == null ? a : new(a.ClassNames.Concat(b.ClassNames));
		/// <summary>The style when <paramref name="condition"/> holds, else none.</summary>
		public Style? Maybe(bool condition) => condition ? this : null;

		static string Sanitize(string name) => new(name.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '-').ToArray());
		public override string ToString() => string.Join(' ', ClassNames);
	}

	/// <summary>The rule forms called on a style: <c>X.Def(…)</c> defines it, <c>X.AndDef(…)</c> nests a rule for when the element also has X.</summary>
	public static class StyleExtensions
	{
		/// <summary><paramref name="style"/> when the condition holds, else none.</summary>
		public static Style? Maybe(this bool condition, Style? style) => condition ? style : null;
		public static CSS.Rule Def(this Style style, params object?[] items) => MUI.DOM.Def(style, items);
		/// <summary>A rule for a selector written out (<c>&amp;</c> stands for the rule it is nested in).</summary>
		public static CSS.Rule Def(this string selector, params object?[] items) => MUI.DOM.Def(selector, items);
		public static CSS.Rule AndDef(this Style style, params object?[] items) => MUI.DOM.AndDef(style, items);
		public static CSS.Rule ChildDef(this Style style, params object?[] items) => MUI.DOM.ChildDef(style, items);
		public static CSS.Rule DirectChildDef(this Style style, params object?[] items) => MUI.DOM.DirectChildDef(style, items);
	}
}

namespace ACL.CSS
{
	using ACL.UI.React;

	/// <summary>One CSS declaration, such as <c>width: 4.5rem</c>.</summary>
	public record Declaration(string Property, string Value)
	{
		public override string ToString() => $"{Property}:{Value}";
	}

	/// <summary>A CSS rule: a selector and its declarations (or a raw block such as keyframes).</summary>
	public record Rule(string Selector, Declaration[] Declarations, string? Raw = null)
	{
		/// <summary>Styles whose declarations this rule takes over (a mixin), and rules nested under it.</summary>
		public Style[] Includes { get; init; } = [];
		public Rule[] Children { get; init; } = [];
		/// <summary>Declarations for the selector of the rule this one is nested in (a mixin).</summary>
		public Rule(params Declaration[] declarations) : this("&", declarations) { }

		public override string ToString()
		{
			if (Raw != null) return Raw;
			var decls = StyleRegistry.Expand(this, 0).Select(d => d.ToString()).ToArray();
			var own = decls.Length == 0 ? "" : $"{Selector}{{{string.Join(';', decls)}}}";
			return string.Join("\n", Children.Select(c => c.ToString()).Prepend(own).Where(x => x.Length > 0));
		}
		public static string ToCSS(IEnumerable<Rule> rules) => string.Join("\n", rules.Select(r => r.ToString()));
	}

	/// <summary>A <c>@media</c> block around rules.</summary>
	public record MediaQuery(string Media, Rule[] Rules) : Rule("@media " + Media, [])
	{
		public override string ToString() => $"@media {Media}{{{ToCSS(Rules)}}}";
	}

	/// <summary>The contents of a CSS file on disk (nothing when it is missing and not required).</summary>
	public record IncludeFile(string Path, bool Required) : Rule(Path, [])
	{
		public override string ToString() => File.Exists(Path) ? File.ReadAllText(Path) : Required ? throw new FileNotFoundException(Path) : "";
	}

	/// <summary>Values some callers pass to CSS property functions instead of strings.</summary>
	public enum Position { @static, relative, absolute, @fixed, sticky }
	public enum Overflow { visible, hidden, auto, scroll }
	public enum VTextOverflow { clip, ellipsis }
	public enum AlignItemsType { Center, Start, End, FlexStart, FlexEnd, Baseline, Stretch }
	public enum DisplayType { Flex, None, Block, Inline, InlineBlock, InlineFlex, Grid }
	public enum FlexDirectionType { Row, Column, RowReverse, ColumnReverse }

	/// <summary>Fills the static <see cref="Style"/> fields of style classes and keeps their rules for the page.</summary>
	public static class StyleRegistry
	{
		static readonly Dictionary<Type, Rule[]?> Registered = new();
		static readonly HashSet<Type> Filled = new();

		/// <summary>Fills the static Style fields of <paramref name="type"/> and its base types; with <paramref name="withRules"/> its rules go to the page.
		/// The rules are read when the page asks for them, once every style class is filled.</summary>
		public static void Register(Type type, bool withRules = true)
		{
			lock (Registered)
			{
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					if (Filled.Add(t))
						foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (f.FieldType == typeof(Style) && !f.IsInitOnly && f.GetValue(null) == null)
								f.SetValue(null, new Style(ClassName(t, f.Name)));
				if (withRules) Registered.TryAdd(type, null);
			}
		}

		static Rule[] RulesOfType(Type type)
		{
			try
			{
				return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
					? RulesOf(Activator.CreateInstance(type, true)!) : [];
			}
			catch (Exception e)
			{
				Sys.Log.Error(e);
				return [];
			}
		}

		/// <summary>The framework's class naming: namespace with dashes, type, member (<c>ACL-MUI_Styles_DropBtn</c>).</summary>
		public static string ClassName(Type type, string member) => $"{type.Namespace?.Replace('.', '-')}_{type.Name}_{member}";

		/// <summary>Registers every class with static <see cref="Style"/> fields in the loaded assemblies.</summary>
		public static void RegisterAll()
		{
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !(a.FullName ?? "").StartsWith("System") && !(a.FullName ?? "").StartsWith("Microsoft")))
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray()!; }
				foreach (var t in types.Where(t => !t.IsGenericTypeDefinition && t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(f => f.FieldType == typeof(Style))))
					Register(t, false);
			}
		}

		/// <summary>The rules an instance of a style class gives through its <c>Rules</c> member.</summary>
		public static Rule[] RulesOf(object instance)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var type = instance.GetType();
			return type.GetProperties(all).Where(p => typeof(IEnumerable<Rule>).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0).Select(p => p.GetValue(instance))
				.Concat(type.GetFields(all).Where(f => typeof(IEnumerable<Rule>).IsAssignableFrom(f.FieldType)).Select(f => f.GetValue(instance)))
				.OfType<IEnumerable<Rule>>().SelectMany(r => r).ToArray();
		}

		static readonly Dictionary<string, List<Rule>> Defined = new();

		/// <summary>Remembers a rule by its selector so that rules that include its style can take over its declarations.</summary>
		public static Rule Define(Rule rule)
		{
			lock (Defined) { if (!Defined.TryGetValue(rule.Selector, out var l)) Defined[rule.Selector] = l = []; l.Add(rule); }
			return rule;
		}

		/// <summary>A rule's declarations with those of the styles it includes (the utility classes of <c>ACL.NUI.Styles</c> by their names).</summary>
		public static IEnumerable<Declaration> Expand(Rule rule, int depth)
		{
			foreach (var style in depth > 8 ? [] : rule.Includes)
			{
				List<Rule>? rules;
				lock (Defined) rules = Defined.TryGetValue(style.Selector, out var l) ? l.ToList() : null;
				if (rules == null) foreach (var d in NUI.Styles.Utility(style.Name)) yield return d;
				else foreach (var r in rules) foreach (var d in Expand(r, depth + 1)) yield return d;
			}
			foreach (var d in rule.Declarations) yield return d;
		}

		public static Rule[] All
		{
			get
			{
				lock (Registered)
				{
					foreach (var type in Registered.Where(r => r.Value == null).Select(r => r.Key).ToArray()) Registered[type] = RulesOfType(type);
					return Registered.Values.SelectMany(r => r!).ToArray();
				}
			}
		}
	}
}

namespace ACL.MUI
{
	/// <summary>The colours of a look; <c>with</c> makes a variant.</summary>
	public record Theme
	{
		public static Theme LightTheme { get; } = new();
		/// <summary>The theme of a session's theme name (one look for now).</summary>
		public static Theme Named(string? name) => LightTheme;
		public string PrimaryColor { get; init; } = "#0d6efd";
		public string DangerColor { get; init; } = "#dc3545";
		public string TextColor { get; init; } = "#212529";
		public string BackgroundColor { get; init; } = "#ffffff";
		public string BorderColor { get; init; } = "#dee2e6";
		public string CheckboxColor { get; init; } = "#0d6efd";
		public string NavSBBackgroundColor { get; init; } = "#343a40";
		public string NavSBDropdownBackgroundColor { get; init; } = "#343a40";
		public string NavSBActiveBackgroundColor { get; init; } = "#0d6efd";
		public string NavSBLinkHoverColor { get; init; } = "#ffffff52";
		public string ModalHeaderBackgroundColor { get; init; } = "#f8f9fa";
		public string AttentionColor { get; init; } = "#fd7e14";
	}
}

namespace ACL.CSS
{
	/// <summary>A style class that gives its rules to the page.</summary>
	public interface IStyleRenderer
	{
		Rule[] Rules { get; }
	}
}
