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
		public override string ToString() => Raw ?? $"{Selector}{{{string.Join(';', Declarations.Select(d => d.ToString()))}}}";
		public static string ToCSS(IEnumerable<Rule> rules) => string.Join("\n", rules.Select(r => r.ToString()));
	}

	/// <summary>The colours of a look; <c>with</c> makes a variant.</summary>
	public record Theme
	{
		public static Theme LightTheme { get; } = new();
		public string PrimaryColor { get; init; } = "#0d6efd";
		public string SecondaryColor { get; init; } = "#6c757d";
		public string DangerColor { get; init; } = "#dc3545";
		public string SuccessColor { get; init; } = "#198754";
		public string WarningColor { get; init; } = "#ffc107";
		public string InfoColor { get; init; } = "#0dcaf0";
		public string TextColor { get; init; } = "#212529";
		public string BackgroundColor { get; init; } = "#ffffff";
		public string BorderColor { get; init; } = "#dee2e6";
		public string CheckboxColor { get; init; } = "#0d6efd";
		public string NavSBBackgroundColor { get; init; } = "#343a40";
		public string NavSBDropdownBackgroundColor { get; init; } = "#343a40";
		public string NavSBActiveBackgroundColor { get; init; } = "#0d6efd";
		public string NavSBLinkHoverColor { get; init; } = "#ffffff52";
		public string ModalHeaderBackgroundColor { get; init; } = "#f8f9fa";
	}

	/// <summary>Fills the static <see cref="Style"/> fields of style classes and keeps their rules for the page.</summary>
	public static class StyleRegistry
	{
		static readonly Dictionary<Type, Rule[]> Registered = new();

		public static void Register(Type type)
		{
			lock (Registered)
			{
				if (Registered.ContainsKey(type)) return;
				Registered[type] = [];
				foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (f.FieldType == typeof(Style) && f.GetValue(null) == null && !f.IsInitOnly)
						f.SetValue(null, new Style(type.Name + "-" + f.Name));
			}
			Rule[] rules = [];
			try
			{
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
					rules = RulesOf(Activator.CreateInstance(type, true)!);
			}
			catch (Exception e) { Sys.Log.Error(e); }
			lock (Registered) Registered[type] = rules;
		}

		/// <summary>The rules an instance of a style class gives through its <c>Rules</c> member.</summary>
		public static Rule[] RulesOf(object instance)
		{
			var type = instance.GetType();
			var member = (MemberInfo?)type.GetProperty("Rules", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				?? type.GetField("Rules", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			var value = member switch
			{
				PropertyInfo p => p.GetValue(instance),
				FieldInfo f => f.GetValue(instance),
				_ => null
			};
			return (value as IEnumerable<Rule>)?.ToArray() ?? [];
		}

		public static Rule[] All
		{
			get { lock (Registered) return Registered.Values.SelectMany(r => r).ToArray(); }
		}
	}
}
