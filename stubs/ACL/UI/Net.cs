// Stand-in for the maker's web host (ACL.Net): the request and response that a handler sees.
using System.Collections.Specialized;
using System.Text;

namespace ACL.Net
{
	/// <summary>Query-string or form values; a missing name gives null, a name without value gives "".</summary>
	public class Arguments : Sys.IArguments
	{
		readonly Dictionary<string, string> Values = new(StringComparer.OrdinalIgnoreCase);

		public Arguments(string? query = null)
		{
			foreach (var part in (query ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				var i = part.IndexOf('=');
				var name = Uri.UnescapeDataString(i < 0 ? part : part[..i]);
				Values[name] = i < 0 ? "" : Uri.UnescapeDataString(part[(i + 1)..].Replace('+', ' '));
			}
		}

		public string? this[string name] => Values.TryGetValue(name, out var v) ? v : null;
		public bool Contains(string name) => Values.ContainsKey(name);
		public IEnumerable<string> Names => Values.Keys;
		public override string ToString() => string.Join('&', Values.Select(v => v.Value == "" ? Uri.EscapeDataString(v.Key) : $"{Uri.EscapeDataString(v.Key)}={Uri.EscapeDataString(v.Value)}"));
	}

	public class HttpRequest
	{
		public string Method { get; init; } = "GET";
		public string Path { get; init; } = "/";
		public Arguments Arguments { get; init; } = new();
		public byte[]? ContentBytes { get; init; }
		public string? RemoteIP { get; init; }
		public NameValueCollection Headers { get; init; } = new();
		public string FullRequestLine => $"{Method} {Path}{(Arguments.ToString() is { Length: > 0 } q ? "?" + q : "")}";
		public string? Content => ContentBytes == null ? null : Encoding.UTF8.GetString(ContentBytes);
	}

	public class HttpResponse
	{
		public int StatusCode { get; set; } = 200;
		public string ContentType { get; set; } = "text/plain; charset=utf-8";
		public byte[] Body { get; set; }
		public string? FileName { get; set; }

		public HttpResponse(string text, string contentType = "text/plain; charset=utf-8")
		{
			Body = Encoding.UTF8.GetBytes(text);
			ContentType = contentType;
		}

		public HttpResponse(byte[] body, string contentType, string? fileName = null)
		{
			Body = body;
			ContentType = contentType;
			FileName = fileName;
		}
	}

	/// <summary>What a handler registered with <c>AddHandler</c> gets; it sets <see cref="Response"/> and returns true when it answered.</summary>
	public class HttpHandlerArgs(HttpRequest request)
	{
		public HttpRequest Request { get; } = request;
		public HttpResponse? Response { get; set; }
		/// <summary>The path after the handler's prefix.</summary>
		public string SubPath { get; init; } = "";
	}
}

namespace ACL.Sys
{
	/// <summary>Named values read by name (a query string, the arguments of an embedding page); a missing name gives null.</summary>
	public interface IArguments
	{
		string? this[string name] { get; }
	}
}
