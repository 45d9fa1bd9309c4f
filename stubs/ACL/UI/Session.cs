// Stand-in for the maker's web host (ACL.UI.Manager): a browser session that renders its tree as HTML.
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using ACL.Net;
using ACL.NUI;
using ACL.UI.React;

namespace ACL.UI.Manager
{
	public class SessionStartupInfo
	{
		/// <summary>The query string of the page the session was opened with (<c>/?backend</c>).</summary>
		public Arguments Arguments { get; init; } = new();
		/// <summary>Arguments of an embedding page (the <c>app</c> query value, itself a query string).</summary>
		public Arguments AppContainerArguments { get; init; } = new();
		public HttpRequest Request { get; init; } = new();

		public static SessionStartupInfo FromRequest(HttpRequest request) => new()
		{
			Arguments = request.Path.Trim('/') is { Length: > 0 } page ? new Arguments(page + "&" + request.Arguments) : request.Arguments, // a page path names the screen: /resetPassword?id=x is /?resetpassword&id=x
			AppContainerArguments = new Arguments(request.Arguments["app"]),
			Request = request
		};
	}

	public record ResizeInformation(Rectangle Rect);

	/// <summary>The browser of a session: <c>MachineId</c> stays the same across its sessions (a cookie the page keeps).</summary>
	public record ClientEnvironment(string MachineId, string? UserAgent, string? RemoteIP)
	{
		public static ClientEnvironment FromRequest(HttpRequest r) => new(
			(r.Headers["Cookie"] ?? "").Split(';').Select(c => c.Trim()).FirstOrDefault(c => c.StartsWith("machine="))?[8..] is { Length: > 0 } id ? id : Guid.NewGuid().ToString("N"),
			r.Headers["User-Agent"], r.RemoteIP);
	}

	/// <summary>What a module may know of the session it runs in.</summary>
	public interface ISessionInfo
	{
		string ID { get; }
		ClientEnvironment ClientEnvironment { get; }
		Sys.Languages Language { get; }
	}

	/// <summary>The session whose request is being handled, whatever its type; null outside a request.</summary>
	public interface ISimpleSession
	{
		string ID { get; }
		string RenderPage();
		string HandleEvent(string handlerID, string? value);
		HttpResponse? GetDownload(string id);
		string? TakeGotoUrl();
		string? Theme { get; }
		/// <summary>How many renders the session has begun (components that keep state per place in the tree count from each render).</summary>
		int RenderCount { get; }
		void Download(byte[] content, string contentType, string fileName);
		/// <summary>Shows <paramref name="message"/> above the page at the next render (a refused command nobody else reports).</summary>
		void ShowError(string message);
		/// <summary>Runs <paramref name="action"/> as a request of this session.</summary>
		void Invoke(Action action);
		/// <summary>What the page is to do after this render (refresh, focus, scroll); cleared when taken.</summary>
		UIContext.Requests UIRequests { get; }
		UIContext.Requests TakeUIRequests();
	}

	/// <summary>The session whose request runs now, whatever its type (null outside a session).</summary>
	public static class CurrentSession
	{
		internal static readonly AsyncLocal<ISimpleSession?> current = new();
		public static ISimpleSession? Instance => current.Value;

		/// <summary>How many times the user acted (clicked, typed, uploaded, pressed a key) in the current session, or on this thread outside one:
		/// what a form holds until the user acts after it was built is its start.</summary>
		internal static StrongBox<int> UserActions => Actions.GetValue(Instance ?? (object)Thread.CurrentThread, _ => new());
		static readonly ConditionalWeakTable<object, StrongBox<int>> Actions = new();
	}

	/// <summary>A session: its tree is rendered anew after each event that the page posts back.</summary>
	public abstract class BaseSession<T> : ISimpleSession, ISessionInfo where T : BaseSession<T>
	{
		static readonly AsyncLocal<T?> current = new();
		/// <summary>The session whose request is being handled.</summary>
		public static T Instance => current.Value!;

		readonly HtmlRenderer Renderer = new();
		readonly object Gate = new();
		readonly Dictionary<string, HttpResponse> Downloads = new();
		bool Started;

		public string ID { get; } = Guid.NewGuid().ToString("N");
		public SessionStartupInfo StartupInfo { get; }
		public ResizeInformation ResizeInformation { get; set; } = new(new Rectangle(0, 0, 1280, 800));
		public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
		public string? Theme { get; set; }
		public string? AppName { get; set; }
		string? PendingUrl;
		public string? Hash { get; set; }
		public ClientEnvironment ClientEnvironment { get; }
		/// <summary>The language of the session's texts, kept as its culture.</summary>
		public Sys.Languages Language
		{
			get => Sys.LanguageInfo.FromCode(Culture.Name, false) is var l && l != Sys.Languages.None ? l : Sys.Languages.E;
			set => Culture = CultureInfo.GetCultureInfo(Sys.LanguageInfo.CultureName(value) ?? "en-US");
		}
		/// <summary>The root URL of the web server that the browser reached (ends with /).</summary>
		public string StaticRootURL => $"http://{StartupInfo.Request.Headers["Host"] ?? "127.0.0.1"}/";
		/// <summary>The URL of the page that holds the session, without query.</summary>
		public string ParentURL => StaticRootURL + StartupInfo.Request.Path.TrimStart('/');
		public int RenderCount { get; private set; }

		/// <summary>The new session is the current one while it builds its controllers (they read its startup arguments).</summary>
		protected BaseSession(SessionStartupInfo info)
		{
			current.Value = (T)this;
			CurrentSession.current.Value = this;
			StartupInfo = info;
			ClientEnvironment = ClientEnvironment.FromRequest(info.Request);
		}

		/// <summary>Sends the browser to <paramref name="url"/> after this render.</summary>
		public void GotoUrl(string url) => PendingUrl = url;

		protected abstract VNode Render();
		protected virtual void OnRunApp() { }
		protected virtual float GetREMPixel() => 16;
		protected virtual IEnumerable<SVGIcon> GetIcons() => [];

		/// <summary>Runs <paramref name="action"/> as this session's request.</summary>
		public TResult Run<TResult>(Func<TResult> action)
		{
			lock (Gate)
			{
				var previous = current.Value;
				var previousAny = CurrentSession.current.Value;
				current.Value = (T)this;
				CurrentSession.current.Value = this;
				var culture = CultureInfo.CurrentCulture;
				CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = Culture;
				try
				{
					if (!Started)
					{
						Started = true;
						OnRunApp();
					}
					return action();
				}
				finally
				{
					current.Value = previous;
					CurrentSession.current.Value = previousAny;
					CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
				}
			}
		}

		public void Invoke(Action action) => Run(() => { action(); return 0; });

		public UIContext.Requests UIRequests { get; private set; } = new();
		public UIContext.Requests TakeUIRequests() { var r = UIRequests; UIRequests = new(); return r; }

		string? Error;
		public void ShowError(string message) => Error = message;

		public string RenderBody() => Run(() =>
		{
			RenderCount++;
			var tree = Render();
			if (Error != null) tree = new VNode("div", [new VNode("div", [Error]).WithStyle(MUI.BasicStyles.ErrorText).WithAttribute("role", "alert"), tree]);
			Error = null;
			return Renderer.Render(tree);
		});

		public string RenderPage()
		{
			var body = RenderBody();
			return Page.Html(AppName ?? "App", Theme ?? "app", ID, body, GetREMPixel(), ClientEnvironment.MachineId, TakeUIRequests().ToJson().ToString(Newtonsoft.Json.Formatting.None));
		}

		/// <summary>Calls the handler <paramref name="handlerID"/> of the last render with the browser's value, then renders again.</summary>
		public string HandleEvent(string handlerID, string? value)
		{
			Run(() =>
			{
				if (!Renderer.Handlers.TryGetValue(handlerID, out var handler)) return 0;
				try
				{
					switch (handler)
					{
						case Action click: click(); break;
						case Action<React.KeyInfo> key: key(React.KeyInfo.Parse(value)); break;
						case Action<string> change: change(value ?? ""); break;
						case Action<byte[], string> upload:
							var i = value?.IndexOf(':') ?? -1;
							upload(Convert.FromBase64String(i < 0 ? value ?? "" : value![(i + 1)..]), i < 0 ? "upload" : value![..i]);
							break;
					}
				}
				catch (Exception e)
				{
					Sys.Log.Error(e);
					ShowError(e.Message);
				}
				return 0;
			});
			return RenderBody();
		}

		/// <summary>Offers a file to the browser; the page opens the download after the render.</summary>
		public void Download(byte[] content, string contentType, string fileName)
		{
			var id = Guid.NewGuid().ToString("N");
			lock (Downloads) Downloads[id] = new HttpResponse(content, contentType, fileName);
			GotoUrl($"/download/{ID}/{id}");
		}

		public string? TakeGotoUrl()
		{
			var url = PendingUrl;
			PendingUrl = null;
			return url;
		}

		public HttpResponse? GetDownload(string id)
		{
			lock (Downloads) return Downloads.Remove(id, out var r) ? r : null;
		}

		/// <summary>Simulates the page posting an event back: for tests and tools that drive a session without a browser.</summary>
		internal IReadOnlyDictionary<string, Delegate> CurrentHandlers => Renderer.Handlers;
	}

	public abstract class Session<T>(SessionStartupInfo info) : BaseSession<T>(info) where T : Session<T>;
}

namespace ACL.UI.React
{
	using ACL.UI.Manager;

	/// <summary>How <see cref="UIContext.SetFocusTo"/> and <see cref="UIContext.ScrollTo"/> treat their target: <c>Disabled</c> only scrolls it into view, without the keyboard focus.</summary>
	[Flags] public enum FocusFlags { None = 0, Disabled = 1 }

	/// <summary>Requests of the current session to its page: render again later, focus or scroll to an element.</summary>
	public static class UIContext
	{
		public class Requests
		{
			public TimeSpan? RefreshIn;
			public string? Focus, Scroll;
			public Newtonsoft.Json.Linq.JObject ToJson() => new()
			{
				["refresh"] = RefreshIn is { } t ? (long)Math.Max(t.TotalMilliseconds, 0) : null,
				["focus"] = Focus,
				["scroll"] = Scroll
			};
		}

		static Requests? Current => CurrentSession.Instance?.UIRequests;

		/// <summary>The page renders again after <paramref name="delay"/> (the shortest request wins).</summary>
		public static void RefreshIn(TimeSpan delay)
		{
			if (Current is { } r && (r.RefreshIn == null || delay < r.RefreshIn)) r.RefreshIn = delay;
		}
		/// <summary>The page renders again as soon as it can.</summary>
		public static void Refresh() => RefreshIn(TimeSpan.Zero);

		/// <summary><paramref name="action"/> bound to the current session: called from any thread, it runs as a request of that session.</summary>
		public static Action GetThreadSafeAction(Action action)
		{
			var session = CurrentSession.Instance;
			return () => { if (session == null || CurrentSession.Instance == session) action(); else session.Invoke(action); };
		}

		/// <summary>After this render the page puts the keyboard focus on (and scrolls to) the element marked by <paramref name="target"/>: a style or a key.</summary>
		public static void SetFocusTo(object? target, FocusFlags flags = FocusFlags.None)
		{
			if (Current is not { } r || Selector(target) is not { } sel) return;
			r.Scroll = sel;
			if (!flags.HasFlag(FocusFlags.Disabled)) r.Focus = sel;
		}
		/// <summary>After this render the page scrolls the element marked by <paramref name="target"/> into view.</summary>
		public static void ScrollTo(object? target, FocusFlags flags = FocusFlags.None)
		{
			if (Current is { } r && Selector(target) is { } sel) r.Scroll = sel;
		}

		static string? Selector(object? target) => target switch
		{
			null => null,
			Style s => s.ClassNames.FirstOrDefault() is { } c ? "." + c : null,
			_ => $"[data-nodekey=\"{target.ToString()?.Replace("\"", "\\\"")}\"]"
		};
	}
}
