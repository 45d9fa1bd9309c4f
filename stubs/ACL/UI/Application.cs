// Stand-in for the maker's web host (ACL.UI.Manager): settings, the web server on 127.0.0.1, sessions and handlers.
using System.Net;
using System.Text;
using ACL.CSS;
using ACL.MQ;
using ACL.Net;
using Newtonsoft.Json.Linq;

namespace ACL.UI.Manager
{
	public record WebListener(string Host, int Port)
	{
		public string Url => $"http://{Host}:{Port}/";
	}

	public class WebServer(WebListener primaryListener)
	{
		public WebListener PrimaryListener { get; } = primaryListener;
	}

	public abstract class Application
	{
		static readonly Dictionary<string, string> Settings = new(StringComparer.OrdinalIgnoreCase);
		public static IMessageBus Bus { get; set; } = null!;
		public static Application Instance { get; protected set; } = null!;
		public static string ExeDirectory => AppContext.BaseDirectory;

		/// <summary>The places where the program's data file <paramref name="relativePath"/> may lie: in the working folder,
		/// beside the program and in the program's parent folder (full paths, whether the file exists or not).</summary>
		public static IEnumerable<string> GetApplicationRelativePaths(string relativePath)
			=> new[] { Environment.CurrentDirectory, ExeDirectory, Path.Combine(ExeDirectory, "..") }
				.Select(folder => Path.GetFullPath(Path.Combine(folder, relativePath))).Distinct();

		readonly List<(string prefix, Func<HttpHandlerArgs, bool> handler)> Handlers = new();
		readonly Dictionary<string, ISimpleSession> Sessions = new();
		HttpListener? Listener;
		WebServer? Server;
		Timer[] Workers = [];

		/// <summary>Reads <c>--name=value</c> and <c>--name value</c> (a bare <c>--name</c> is set to "").</summary>
		protected Application(string[] args)
		{
			Instance = this;
			Settings.Clear();
			for (var i = 0; i < args.Length; i++)
			{
				if (!args[i].StartsWith("--")) continue;
				var arg = args[i][2..];
				var eq = arg.IndexOf('=');
				if (eq >= 0) Settings[arg[..eq]] = arg[(eq + 1)..];
				else if (i + 1 < args.Length && !args[i + 1].StartsWith("--")) Settings[arg] = args[++i];
				else Settings[arg] = "";
			}
			if (ArgumentOrSetting("StartDay") is { Length: > 0 } startDay)
				Sys.Time.StartDay = DateOnly.FromDateTime(DateTime.Parse(startDay, System.Globalization.CultureInfo.InvariantCulture));
			StyleRegistry.RegisterAll();
		}

		/// <summary>The command-line value of <paramref name="name"/>, else the environment variable of that name, else null.</summary>
		public static string? ArgumentOrSetting(string? name)
		{
			if (name == null) return null;
			return Settings.TryGetValue(name, out var v) ? v : Environment.GetEnvironmentVariable(name);
		}

		public static T ArgumentOrSetting<T>(string name, T fallback)
		{
			var text = ArgumentOrSetting(name);
			if (string.IsNullOrEmpty(text)) return fallback;
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (type.IsEnum) return (T)Enum.Parse(type, text, true);
			return (T)Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static bool HasArgumentOrSetting(string name) => ArgumentOrSetting(name) != null;

		public abstract ISimpleSession CreateSession(SessionStartupInfo info);
		public virtual Rule[] GetCSSRules(string path) => StyleRegistry.All;
		public virtual bool OnRun() => true;
		protected virtual void OnRunning() { }

		public void AddHandler(string prefix, Func<HttpHandlerArgs, bool> handler) => Handlers.Add((prefix.Trim('/'), handler));

		public WebServer GetRunningWebServer() => Server ?? throw new InvalidOperationException("the web server is not running");

		/// <summary>Starts the program: <see cref="OnRun"/>, the web server at <c>--port</c>, <see cref="OnRunning"/>, the program's workers; then serves until stopped.</summary>
		public void Run()
		{
			if (!Start()) return;
			Console.WriteLine("listening on " + Server!.PrimaryListener.Url);
			new ManualResetEvent(false).WaitOne();
		}

		public bool Start()
		{
			if (!OnRun()) return false;
			var port = ArgumentOrSetting("port", 8080);
			Listener = new HttpListener();
			Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			Listener.Start();
			Server = new WebServer(new WebListener("127.0.0.1", port));
			OnRunning();
			Workers = Sys.Worker.StartAll(GetType().Assembly);
			_ = Task.Run(Serve);
			return true;
		}

		public void Stop()
		{
			foreach (var worker in Workers) worker.Dispose();
			Listener?.Close();
		}

		async Task Serve()
		{
			while (Listener is { IsListening: true })
			{
				HttpListenerContext context;
				try { context = await Listener.GetContextAsync(); }
				catch { return; }
				_ = Task.Run(() => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			HttpResponse response;
			try { response = Handle(ToRequest(context.Request)); }
			catch (Exception e)
			{
				Sys.Log.Error(e);
				response = new HttpResponse(e.Message) { StatusCode = 500 };
			}
			try
			{
				context.Response.StatusCode = response.StatusCode;
				context.Response.ContentType = response.ContentType;
				if (response.FileName != null)
					context.Response.AddHeader("Content-Disposition", $"attachment; filename=\"{response.FileName}\"");
				context.Response.OutputStream.Write(response.Body);
				context.Response.Close();
			}
			catch (Exception e) { Sys.Log.Error(e.Message); }
		}

		static HttpRequest ToRequest(HttpListenerRequest r)
		{
			byte[]? body = null;
			if (r.HasEntityBody)
			{
				using var ms = new MemoryStream();
				r.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			return new HttpRequest
			{
				Method = r.HttpMethod,
				Path = r.Url!.AbsolutePath,
				Arguments = new Arguments(r.Url.Query),
				ContentBytes = body,
				RemoteIP = r.RemoteEndPoint?.Address.ToString(),
				Headers = r.Headers
			};
		}

		/// <summary>Answers one request: a page, an event of a page, a style sheet, a download or a registered handler.</summary>
		public HttpResponse Handle(HttpRequest request)
		{
			var path = request.Path.Trim('/');
			foreach (var (prefix, handler) in Handlers)
				if (prefix.Length > 0 && (path == prefix || path.StartsWith(prefix + "/")))
				{
					var args = new HttpHandlerArgs(request) { SubPath = path[prefix.Length..].TrimStart('/') };
					if (handler(args) && args.Response != null) return args.Response;
				}

			if (path.EndsWith(".css"))
				return new HttpResponse(Rule.ToCSS(GetCSSRules(path).Concat(StyleRegistry.All).Distinct()), "text/css; charset=utf-8");

			if (path == "event" && request.Method == "POST")
			{
				var o = JObject.Parse(request.Content ?? "{}");
				var session = FindSession((string?)o["session"]);
				if (session == null) return new HttpResponse("session expired") { StatusCode = 410 };
				var html = session.HandleEvent((string)o["id"]!, (string?)o["value"]);
				var reply = new JObject { ["html"] = html };
				if (session.TakeGotoUrl() is { } url) reply["goto"] = url;
				reply["ui"] = session.TakeUIRequests().ToJson();
				return new HttpResponse(reply.ToString(), "application/json");
			}

			if (path.StartsWith("download/"))
			{
				var parts = path.Split('/');
				return parts.Length == 3 && FindSession(parts[1])?.GetDownload(parts[2]) is { } file ? file : new HttpResponse("not found") { StatusCode = 404 };
			}

			if (path.All(char.IsLetter))
			{
				var session = CreateSession(SessionStartupInfo.FromRequest(request));
				lock (Sessions) Sessions[session.ID] = session;
				return new HttpResponse(session.RenderPage(), "text/html; charset=utf-8");
			}
			return new HttpResponse("not found") { StatusCode = 404 };
		}

		ISimpleSession? FindSession(string? id)
		{
			if (id == null) return null;
			lock (Sessions) return Sessions.TryGetValue(id, out var s) ? s : null;
		}
	}

	public abstract class Application<T> : Application where T : Application<T>
	{
		public static new T Instance => (T)Application.Instance;
		protected Application(string[] args) : base(args) { }
	}

	/// <summary>The HTML page around a session's tree, and the small script that posts clicks and changes back (and asks for a new render every second while a timer shows).</summary>
	public static class Page
	{
		public static string Html(string title, string theme, string sessionID, string body, float remPixel, string machineID = "", string ui = "{}") => $$"""
			<!DOCTYPE html>
			<html><head><meta charset="utf-8"><title>{{WebUtility.HtmlEncode(title)}}</title>
			<meta name="viewport" content="width=device-width, initial-scale=1">
			<link rel="stylesheet" href="/{{theme}}.css">
			<style>html{font-size:{{remPixel}}px;font-family:sans-serif}</style>
			<script>
			const session = "{{sessionID}}";
			if (!document.cookie.includes("machine=")) document.cookie = "machine={{machineID}}; max-age=315360000; path=/";
			async function post(id, value) {
				const r = await fetch("/event", { method: "POST", body: JSON.stringify({ session, id, value }) });
				const reply = await r.json();
				document.getElementById("root").innerHTML = reply.html;
				if (reply.goto) window.location.href = reply.goto;
				ui(reply.ui);
			}
			let refreshTimer;
			function ui(u) {
				if (!u) return;
				if (u.refresh != null) { clearTimeout(refreshTimer); refreshTimer = setTimeout(() => post("refresh", null), u.refresh); }
				const s = u.scroll && document.querySelector(u.scroll), f = u.focus && document.querySelector(u.focus);
				if (s) s.scrollIntoView({ block: "nearest" });
				if (f) (f.matches("input,select,textarea") ? f : f.querySelector("input,select,textarea") || f).focus();
			}
			document.addEventListener("DOMContentLoaded", () => ui({{ui}}));
			document.addEventListener("click", e => {
				const el = e.target.closest("[data-click]");
				if (el) { e.preventDefault(); post(el.dataset.click, [0, e.shiftKey, e.ctrlKey, e.altKey].map(Number).join()); }
			});
			document.addEventListener("keydown", e => {
				const el = e.target.closest("[data-key]");
				if (!el || !(el.dataset.keyfilter ? new Function("return " + el.dataset.keyfilter)()(e.keyCode, true) : [13, 27, 33, 34, 35, 36, 37, 38, 39, 40].includes(e.keyCode))) return;
				e.preventDefault(); post(el.dataset.key, [e.keyCode, e.shiftKey, e.ctrlKey, e.altKey].map(Number).join());
			});
			document.addEventListener("change", e => {
				const el = e.target.closest("[data-change],[data-upload]");
				if (!el) return;
				if (el.dataset.upload && el.files && el.files[0]) {
					const f = el.files[0], reader = new FileReader();
					reader.onload = () => post(el.dataset.upload, f.name + ":" + reader.result.split(",")[1]);
					reader.readAsDataURL(f);
				} else if (el.dataset.change) post(el.dataset.change, el.type === "checkbox" ? String(el.checked) : el.value);
			});
			setInterval(() => {
				const a = document.activeElement;
				if (document.querySelector("[data-refresh]") && !document.querySelector("details[open]") && !(a && /^(INPUT|TEXTAREA|SELECT)$/.test(a.tagName))) post("refresh", null);
			}, 1000);
			</script></head>
			<body><div id="root">{{body}}</div></body></html>
			""";
	}
}
