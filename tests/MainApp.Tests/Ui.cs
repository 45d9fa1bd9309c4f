using ACL.ES;
using ACL.MQ;
using ACL.UI.React;

namespace MainApp.Tests;

/// <summary>Drives a rendered tree as a user would: clicks on labelled elements, types into labelled fields.</summary>
static class Ui
{
	/// <summary>
	/// Depth-first, with each node before its children.
	/// </summary>
	public static IEnumerable<VNode> All(VNode? node) =>
		node == null ? [] : new[] { node }.Concat(node.Children.SelectMany(All));

	/// <summary>
	/// Because All lists a parent before its children, Last prefers the innermost and latest match.
	/// Disabled elements are skipped unless evenDisabled is set, and no match throws.
	/// </summary>
	public static VNode Clickable(VNode root, string text, bool evenDisabled = false) =>
		All(root).Last(n => n.Click != null && n.InnerText.Contains(text) && (evenDisabled || !n.Attributes.ContainsKey("disabled")));

	public static void Click(Func<VNode> render, string text) => Clickable(render(), text).Click!();

	/// <summary>The input of the field whose label is <paramref name="label"/> (the <paramref name="index"/>-th such field).</summary>
	public static VNode Field(VNode root, string label, int index = 0) =>
		All(root).Where(n => n.Children.Any(c => c.InnerText.Trim() == label) && All(n).Count(c => c.Change != null) == 1)
			.Select(n => All(n).First(c => c.Change != null)).Distinct().ElementAt(index);

	/// <summary>
	/// index counts only fields with the same label, in tree order.
	/// </summary>
	public static void Type(Func<VNode> render, string label, string text, int index = 0) => Field(render(), label, index).Change!(text);

	/// <summary>
	/// A plain substring search over all text of the tree, so a label matches inside longer text
	/// too.
	/// </summary>
	public static bool Shows(VNode root, string text) => root.InnerText.Contains(text);

	/// <summary>A port on 127.0.0.1 that nothing listens on now, for a started program or a small local server.</summary>
	public static int FreePort()
	{
		// Port 0 lets the system pick a free port. Once stopped, another process may take it
		// before it is used.
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}

/// <summary>A store in a temporary folder, joined as the program joins it: store, bus, subscriptions over BC's and MainApp's types.</summary>
sealed class TestStore : IDisposable
{
	/// <summary>
	/// A new temporary folder for each store; Dispose deletes it with everything in it.
	/// </summary>
	public string Folder { get; } = Directory.CreateTempSubdirectory("mainapp-tests").FullName;
	public MessageBus Bus { get; private set; } = null!;

	/// <summary>The program object, as the screens find it (its customer stays unset: no drop zone's own rules).</summary>
	static TestStore() => new Application(["--RootUrl", "http://localhost/"]);

	public TestStore() => Open();

	/// <summary>Opens the store file again, as a restart does: the projections are built anew from the stored events.</summary>
	public void Open()
	{
		// Types from both assemblies, so events and projections of BC and MainApp are read and
		// subscribed alike.
		var types = typeof(BC.Tr).Assembly.GetTypes().Concat(typeof(MainApp.Billing.Controller.TaxRateController).Assembly.GetTypes()).ToArray();
		var (path, allTypes) = StoreHelper.InitStore(Path.Combine(Folder, "manifest.events"), false, false, types);
		var store = new JSONFileStore(path, allTypes, RecordMemberArrayConverterFactory.GetConverter);
		// Each Open makes a new bus and hands it to the UI manager. Controllers send through
		// whatever bus is set when they act.
		Bus = new MessageBus();
		new SubscriptionManager(new Repository(store), Bus).Run(store, types);
		ACL.UI.Manager.Application.Bus = Bus;
	}

	/// <summary>Opens the store as the program does (with the framework's users and roles), for screens that log a jumper in.</summary>
	public IMessageBus OpenWithUsers()
	{
		// Sets the UI manager's bus but leaves Bus as it was.
		var (bus, _, _) = InfrastructureFactory.Init(Path.Combine(Folder, "manifest"));
		ACL.UI.Manager.Application.Bus = bus;
		return bus;
	}

	public void Dispose() => Directory.Delete(Folder, true);
}

/// <summary>A small mail server on 127.0.0.1 that the program object is started with (<c>--smtpHost=127.0.0.1 --smtpPort=… --smtpFrom=…</c> on
/// its command line, until disposed): it takes every mail and keeps its SMTP dialogue (recipients, headers and text) as one string.</summary>
sealed class MailSink : IDisposable
{
	readonly System.Net.Sockets.TcpListener Listener = new(System.Net.IPAddress.Loopback, 0);
	public System.Collections.Concurrent.BlockingCollection<string> Mails { get; } = new();
	public int Port => ((System.Net.IPEndPoint)Listener.LocalEndpoint).Port;

	public MailSink()
	{
		Listener.Start();
		// Replaces the program object with one that mails to this sink; Dispose puts the plain one
		// back.
		_ = new Application(["--RootUrl", "http://localhost/", "--smtpHost=127.0.0.1", $"--smtpPort={Port}", "--smtpFrom=office@example.com"]);
		_ = Task.Run(async () =>
		{
			while (true)
			{
				using var client = await Listener.AcceptTcpClientAsync();
				using var stream = client.GetStream();
				// SMTP needs CRLF line ends, and AutoFlush sends each reply at once.
				var (reader, writer, mail) = (new StreamReader(stream), new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" }, new System.Text.StringBuilder());
				await writer.WriteLineAsync("220 sink");
				// Each line is answered "250 ok". DATA first gets "354", then the body is read up
				// to a lone "." before the 250. The loop ends on QUIT or a closed connection.
				for (string? line; (line = await reader.ReadLineAsync()) is not (null or "QUIT"); await writer.WriteLineAsync("250 ok"))
				{
					mail.AppendLine(line);
					if (line != "DATA") continue;
					await writer.WriteLineAsync("354 go on");
					while ((line = await reader.ReadLineAsync()) is not (null or ".")) mail.AppendLine(line);
				}
				await writer.WriteLineAsync("221 bye");
				// One string per connection, holding the commands as well as the mail text.
				Mails.Add(mail.ToString());
			}
		});
	}

	/// <summary>The next mail taken (waits up to 20 s: the program sends 5 s after it records a mail), or null.</summary>
	public string? Next() => Mails.TryTake(out var mail, 20000) ? mail : null;

	public void Dispose()
	{
		Listener.Stop();
		_ = new Application(["--RootUrl", "http://localhost/"]); // the program object as the other tests find it
	}
}
