// Stand-in for the maker's framework (ACL.TemplateEngine): fills a template's ${...} placeholders and if="..."/source="..." elements from a data object.
using System.Collections;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace ACL.TemplateEngine;

/// <summary>Syntax: <c>${Name}</c>, <c>${A.B}</c>, <c>${List.0.B}</c>, <c>${Method(arg)}</c> give a value; an HTML element with <c>if="Expr"</c>/<c>if="!Expr"</c> stays only when it holds, one with <c>source="Expr"</c> repeats per item (item read first).</summary>
public static class Renderer
{
	/// <summary>Parses an HTML page into a document to query.</summary>
	public static AngleSharp.Html.Dom.IHtmlDocument HtmlDocFromString(string html) => new AngleSharp.Html.Parser.HtmlParser().ParseDocument(html ?? "");

	/// <summary>Fills an HTML template from <paramref name="data"/>.</summary>
	public static string RenderHtmlFromString(string template, object data) => new Run(CultureInfo.CurrentCulture, false, true).Fill(template ?? "", new(data, null));

	/// <summary>Fills an e-mail template, <paramref name="textBody"/> its plain text; <paramref name="fallbackData"/> answers names data lacks, <paramref name="strict"/> throws on unknown names, <paramref name="language"/> (culture or language name) sets formatting.</summary>
	public static string RenderEmailFromString(string template, object data, out string textBody, object? fallbackData = null, bool strict = false, object? language = null)
	{
		var html = new Run(CultureOf(language), strict, true).Fill(template ?? "", new(data, fallbackData == null ? null : new(fallbackData, null)));
		textBody = ToText(html);
		return html;
	}

	/// <summary>Replaces the placeholders of a plain text (SMS) without HTML handling.</summary>
	public static string ReplaceStringsInPlainText(string content, object data) => new Run(CultureInfo.CurrentCulture, false, false).Fill(content ?? "", new(data, null));

	static CultureInfo CultureOf(object? language) => language?.ToString() is { } n
		? CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c => c.Name != "" && (n.Equals(c.Name, StringComparison.OrdinalIgnoreCase) || n.Equals(c.EnglishName, StringComparison.OrdinalIgnoreCase) || n.Equals(c.NativeName, StringComparison.OrdinalIgnoreCase))) ?? CultureInfo.CurrentCulture
		: CultureInfo.CurrentCulture;

	static string ToText(string html)
	{
		var t = Regex.Replace(html, @"<(style|script|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		t = Regex.Replace(t, @"<a\b[^>]*\bhref=""([^""]*)""[^>]*>(.*?)</a\s*>", "$2 ($1)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		t = Regex.Replace(t, @"<br\s*/?>|</(p|div|tr|li|h\d|table)\s*>", "\n", RegexOptions.IgnoreCase);
		t = WebUtility.HtmlDecode(Regex.Replace(t, "<[^>]+>", ""));
		t = Regex.Replace(Regex.Replace(t, @"[ \t\r]+", " "), @" ?\n[ \n]*", m => m.Value.Count(c => c == '\n') > 1 ? "\n\n" : "\n");
		return t.Trim();
	}

	record Scope(object? Data, Scope? Parent)
	{
		public IEnumerable<object?> All() => Parent == null ? [Data] : Parent.All().Prepend(Data);
	}

	class Run(CultureInfo culture, bool strict, bool html)
	{
		static readonly Regex Placeholder = new(@"\$\{([^{}]*)\}");
		static readonly Regex BoundTag = new(@"<([A-Za-z][\w-]*)((?:[^>""']|""[^""]*""|'[^']*')*?)\s(if|source)=""([^""]*)""((?:[^>""']|""[^""]*""|'[^']*')*?)(/?)>");
		static readonly HashSet<string> VoidTags = new(["area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "source", "track", "wbr"], StringComparer.OrdinalIgnoreCase);

		public string Fill(string text, Scope scope)
		{
			var sb = new StringBuilder();
			var pos = 0;
			for (Match m; html && (m = BoundTag.Match(text, pos)).Success;)
			{
				sb.Append(Replace(text[pos..m.Index], scope));
				var tag = m.Groups[1].Value;
				var end = m.Index + m.Length;
				var (close, after) = m.Groups[6].Value == "/" || VoidTags.Contains(tag) ? (end, end) : FindClose(text, tag, end);
				var element = $"<{tag}{m.Groups[2].Value}{m.Groups[5].Value}{m.Groups[6].Value}>" + text[end..after];
				var expr = m.Groups[4].Value.Trim();
				if (m.Groups[3].Value == "if")
				{
					var negate = expr.StartsWith('!');
					if (IsTrue(Resolve(negate ? expr[1..] : expr, scope)) != negate) sb.Append(Fill(element, scope));
				}
				else foreach (var item in Items(Resolve(expr, scope))) sb.Append(Fill(element, new(item, scope)));
				pos = after;
			}
			return sb.Append(Replace(text[pos..], scope)).ToString();
		}

		static (int Close, int After) FindClose(string text, string tag, int start)
		{
			var depth = 1;
			for (var m = Regex.Match(text[start..], $@"<(/?){Regex.Escape(tag)}\b[^>]*?(/?)>", RegexOptions.IgnoreCase); m.Success; m = m.NextMatch())
			{
				if (m.Groups[1].Value != "/") depth += m.Groups[2].Value == "/" ? 0 : 1;
				else if (--depth == 0) return (start + m.Index, start + m.Index + m.Length);
			}
			return (text.Length, text.Length);
		}

		string Replace(string text, Scope scope) => Placeholder.Replace(text, m =>
		{
			var value = Format(Resolve(m.Groups[1].Value, scope));
			return html ? WebUtility.HtmlEncode(value) : value;
		});

		object? Resolve(string expr, Scope scope)
		{
			expr = expr.Trim();
			if (expr.StartsWith("${") && expr.EndsWith('}')) expr = expr[2..^1].Trim();
			var call = Regex.Match(expr, @"^(?:([\w.]+)\.)?(\w+)\((.*)\)$");
			if (!call.Success) return ResolvePath(expr, scope);
			var targets = call.Groups[1].Success ? [ResolvePath(call.Groups[1].Value, scope)] : scope.All();
			var args = call.Groups[3].Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(a => a.Trim('"', '\'')).ToArray();
			foreach (var target in targets)
			{
				var method = target?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
					.FirstOrDefault(mi => mi.Name.Equals(call.Groups[2].Value, StringComparison.OrdinalIgnoreCase) && mi.GetParameters().Length == args.Length);
				if (method != null) return method.Invoke(target, method.GetParameters().Select((p, i) => ConvertArg(args[i], p.ParameterType)).ToArray());
			}
			return Missing(expr);
		}

		object? ResolvePath(string path, Scope scope)
		{
			var names = path.Split('.', StringSplitOptions.TrimEntries);
			foreach (var data in scope.All())
			{
				var value = Member(data, names[0]);
				if (value == NotFound) continue;
				foreach (var name in names.Skip(1))
					if ((value = Member(value, name)) == NotFound) return Missing(path);
				return value;
			}
			return Missing(path);
		}

		static readonly object NotFound = new();

		/// <summary>A dictionary entry, list item (by index), public property or field of <paramref name="obj"/>; <see cref="NotFound"/> if it has none.</summary>
		static object? Member(object? obj, string name)
		{
			if (obj is IDictionary d) return d.Contains(name) ? d[name] : NotFound;
			if (obj is IList l && int.TryParse(name, out var i)) return i >= 0 && i < l.Count ? l[i] : NotFound;
			var type = obj?.GetType();
			if (type?.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.GetIndexParameters().Length == 0 && p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) is { } prop) return prop.GetValue(obj);
			if (type?.GetFields(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) is { } field) return field.GetValue(obj);
			return NotFound;
		}

		object? Missing(string expr) => strict ? throw new KeyNotFoundException($"Template value not found: {expr}") : null;

		static object? ConvertArg(string arg, Type type) => type == typeof(string) || type == typeof(object) ? arg
			: (Nullable.GetUnderlyingType(type) ?? type) is var t && t.IsEnum ? Enum.Parse(t, arg, true) : Convert.ChangeType(arg, t, CultureInfo.InvariantCulture);

		static bool IsTrue(object? value) => value switch
		{
			null => false,
			bool b => b,
			string s => s.Length > 0,
			IEnumerable e => e.Cast<object>().Any(),
			_ => true,
		};

		static IEnumerable<object?> Items(object? value) => value switch
		{
			null => [],
			string s => [s],
			IEnumerable e => e.Cast<object?>(),
			_ => [value],
		};

		string Format(object? value) => value switch
		{
			null => "",
			string s => s,
			DateOnly d => d.ToString("d", culture),
			TimeOnly t => t.ToString("t", culture),
			DateTime dt => dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "d" : "g", culture),
			IFormattable f => f.ToString(null, culture),
			IEnumerable e => string.Join(", ", e.Cast<object?>().Select(Format)),
			_ => value.ToString() ?? "",
		};
	}
}
