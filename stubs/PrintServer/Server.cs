// Stand-in for the maker's print server (PrintServer: HTML to PDF for tickets, vouchers and invoices). It renders locally with
// Debian's headless chromium (package `chromium`, which .ci/run installs where missing): the page (resolve("")) and the files it
// references by a relative name (resolve(name)) go to a temp folder, and `chromium --headless --print-to-pdf` prints the page.
// The original also served remote render agents under HandlerPrefix; here that handler only tells which renderer is used.
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using ACL.Net;
using ACL.UI.Manager;

namespace PrintServer;

public static partial class Server
{
	public static string HandlerPrefix => "printserver";

	static readonly string[] Browsers = ["chromium", "chromium-browser", "google-chrome"];

	/// <summary>The renderer's executable: the first of <see cref="Browsers"/> found on PATH.</summary>
	static string? Browser => (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
		.SelectMany(dir => Browsers.Select(name => Path.Combine(dir, name))).FirstOrDefault(File.Exists);

	/// <summary>Answers <c>/printserver</c> with the renderer in use; anything below it (the remote agents' calls) gets 404.</summary>
	public static Func<HttpHandlerArgs, bool> GetHandler(WebListener listener) => args =>
	{
		args.Response = args.SubPath == ""
			? new HttpResponse($"print server at {listener.Url}{HandlerPrefix}: renders with {Browser ?? "no chromium found"}")
			: new HttpResponse("no render agents in this print server") { StatusCode = 404 };
		return true;
	};

	/// <summary>Prints the HTML page <c>resolve("")</c> to PDF; the files it references come from <c>resolve(name)</c>.
	/// <paramref name="timeout"/> defaults to one minute; <paramref name="printBackground"/> keeps background colours and images.</summary>
	public static byte[] ConvertBytesToPdf(Func<string, byte[]> resolve, TimeSpan? timeout, bool printBackground)
	{
		var browser = Browser ?? throw new InvalidOperationException("HTML to PDF needs chromium (apt-get install chromium)");
		var folder = Directory.CreateTempSubdirectory("printserver-");
		try
		{
			var html = Encoding.UTF8.GetString(resolve(""));
			foreach (var name in ReferencedFiles(html))
			{
				var bytes = resolve(name);
				if (bytes.Length == 0) continue;
				var path = Path.Combine(folder.FullName, name);
				Directory.CreateDirectory(Path.GetDirectoryName(path)!);
				File.WriteAllBytes(path, bytes);
			}
			if (printBackground) html = "<style>*{-webkit-print-color-adjust:exact;print-color-adjust:exact}</style>" + html;
			var page = Path.Combine(folder.FullName, "page.html");
			File.WriteAllText(page, html);

			var pdf = Path.Combine(folder.FullName, "page.pdf");
			var start = new ProcessStartInfo(browser)
			{
				ArgumentList = { "--headless", "--no-sandbox", "--disable-gpu", "--no-pdf-header-footer", "--user-data-dir=" + Path.Combine(folder.FullName, "profile"),
					"--print-to-pdf=" + pdf, new Uri(page).AbsoluteUri },
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using var process = Process.Start(start)!;
			var error = process.StandardError.ReadToEndAsync();
			_ = process.StandardOutput.ReadToEndAsync();
			if (!process.WaitForExit(timeout ?? TimeSpan.FromMinutes(1)))
			{
				process.Kill(true);
				throw new TimeoutException("chromium did not print the page in time");
			}
			return File.Exists(pdf) ? File.ReadAllBytes(pdf) : throw new InvalidOperationException("chromium printed no PDF: " + error.Result);
		}
		finally
		{
			try { folder.Delete(true); } catch (IOException) { }
		}
	}

	/// <summary>The relative file names in src/href attributes and CSS url(...) of the page (no URLs with a scheme, no absolute paths, no "..").</summary>
	static IEnumerable<string> ReferencedFiles(string html) => Reference().Matches(html)
		.Select(m => Uri.UnescapeDataString(System.Net.WebUtility.HtmlDecode(m.Groups["name"].Value).Trim()))
		.Where(name => name.Length > 0 && !name.Contains(':') && !name.StartsWith('/') && !name.StartsWith('#') && !name.Split('/', '\\').Contains(".."))
		.Distinct(StringComparer.OrdinalIgnoreCase);

	[GeneratedRegex("""(?:\b(?:src|href)\s*=\s*["']|url\(\s*["']?)(?<name>[^"')?#]+)""", RegexOptions.IgnoreCase)]
	private static partial Regex Reference();
}
