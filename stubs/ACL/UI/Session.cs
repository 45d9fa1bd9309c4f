// Stand-in for the maker's web host (ACL.UI.Manager): a browser session that renders its tree as HTML.
using System.Drawing;
using System.Globalization;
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
			Arguments = request.Arguments,
			AppContainerArguments = new Arguments(request.Arguments["app"]),
			Request = request
		};
	}

	public record ResizeInformation(Rectangle Rect);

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
	}

	/// <summary>The session whose request runs now, whatever its type (null outside a session).</summary>
	public static class CurrentSession
	{
		internal static readonly AsyncLocal<ISimpleSession?> current = new();
		public static ISimpleSession? Instance => current.Value;
	}

	/// <summary>A session: its tree is rendered anew after each event that the page posts back.</summary>
	public abstract class BaseSession<T> : ISimpleSession where T : BaseSession<T>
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
		public string? GotoUrl { get; set; }
		public string? Hash { get; set; }
		public int RenderCount { get; private set; }

		protected BaseSession(SessionStartupInfo info) => StartupInfo = info;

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

		public string RenderBody() => Run(() =>
		{
			RenderCount++;
			return Renderer.Render(Render());
		});

		public string RenderPage()
		{
			var body = RenderBody();
			return Page.Html(AppName ?? "App", Theme ?? "app", ID, body, GetREMPixel());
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
				catch (Exception e) { Sys.Log.Error(e); }
				return 0;
			});
			return RenderBody();
		}

		/// <summary>Offers a file to the browser; the page opens the download after the render.</summary>
		public void Download(byte[] content, string contentType, string fileName)
		{
			var id = Guid.NewGuid().ToString("N");
			lock (Downloads) Downloads[id] = new HttpResponse(content, contentType, fileName);
			GotoUrl = $"/download/{ID}/{id}";
		}

		public string? TakeGotoUrl()
		{
			var url = GotoUrl;
			GotoUrl = null;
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
